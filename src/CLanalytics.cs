/*
 * Sends gameplay, monetisation, ad and rating events to Unity Analytics. Each method builds a new
 * parameter dictionary and passes it to Analytics.CustomEvent under a name that starts with the
 * shared prefix. Enum arguments are sent by their ToString names, so dashboards show readable
 * labels, and renaming an enum member changes the recorded value. Settings flags are read from the
 * CLsaveData singleton. No state is kept between calls, so the methods can be called in any order,
 * and the caller decides when each event fires.
 */
using UnityEngine;
using UnityEngine.Analytics;

using System;
using System.Collections.Generic;

public class CLanalytics : MonoBehaviour
{
    /// <summary>
    /// Prepended to every event name in this class, so changing it changes every event name the
    /// analytics service receives.
    /// </summary>
    const string eventNamePrefix = "TEST_";
#region Tutorial
    /// <summary>
    /// The parameter dictionary is empty, so the event name alone carries the information.
    /// </summary>
    public void RecordTutorialStart()
    {
        Analytics.CustomEvent( eventNamePrefix + "TutorialStart", new Dictionary<string,object>() );
    }

    /// <summary>
    /// Completed and crashed tutorial endings use separate event names but the same two parameters,
    /// so the two outcomes can be compared directly.
    /// </summary>
    public void RecordTutorialOutcome_Completed( int score, CLsaveData.e_controlMethod controlMethod )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "TutorialEnd_Completed",
            new Dictionary<string,object>
            {
                { "Score", score },
                { "Control Method", controlMethod.ToString() }
            }
        );
    }
    /// <summary>
    /// Same payload as the completed case; only the event name differs.
    /// </summary>
    public void RecordTutorialOutcome_Crash( int score, CLsaveData.e_controlMethod controlMethod )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "TutorialEnd_Crashed",
            new Dictionary<string,object>
            {
                { "Score", score },
                { "Control Method", controlMethod.ToString() }
            }
        );
    }
    /// <summary>
    /// Reports how many tutorial attempts failed before the player skipped, together with the
    /// control method in use.
    /// </summary>
    public void RecordTutorialSkip( int tutorialFails, CLsaveData.e_controlMethod controlMethod )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "TutorialSkipped",
            new Dictionary<string,object>
            {
                { "Tutorial Fails", tutorialFails },
                { "Control Method", controlMethod.ToString() }
            }
        );
    }
#endregion
#region Continues
    /// <summary>
    /// The outcome of one continue prompt, sent by name, so a new member shows up as a new string
    /// value with no other changes.
    /// </summary>
    public enum ContinueOutcome
    {
        Quit,
        Free_AdsDisabled,
        Coins,
        WatchAd,
        WatchAd_Skip,
        WatchAd_Fail,
        WatchAd_NoAds
    };
    /// <summary>
    /// The continue number is part of the event name rather than a parameter, so each continue
    /// index is a separate event; for example, continueNum 2 gives "TEST_Continue_2".
    /// </summary>
    public void RecordContinueOutcome( int continueNum, ContinueOutcome continueOutcome )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "Continue_" + continueNum,
            new Dictionary<string,object>
            {
                { "Continue Outcome", continueOutcome.ToString() }
            }
        );
    }
#endregion
    /// <summary>
    /// Records a snapshot of device performance, display and user settings at the start of each
    /// game, plus the ground type the caller passes in.
    /// </summary>
    public void RecordGameStart( string groundType )
    {
        // Framerate comes from the last frame's unscaled delta alone, so 0.02 s gives 50; it is
        // not an average. The quality string joins the quality level and an antialiasing flag, so
        // level 3 with antialiasing 4 gives "3_AA", and antialiasing 0 gives "3_NOAA". The
        // save-data booleans are sent as "On" or "Off".
        Analytics.CustomEvent
        (
            eventNamePrefix + "Start",
            new Dictionary<string,object>
            {
                { "Target Framerate", Application.targetFrameRate },
                { "Framerate", 1.0f/Time.unscaledDeltaTime },
                { "Quality Setting",
                    "" +
                    QualitySettings.GetQualityLevel() +
                    (QualitySettings.antiAliasing!=0 ? "_AA" : "_NOAA")
                },
                { "Screen Width", Screen.width },
                { "Screen Height", Screen.height },
                { "Screen dpi", Screen.dpi },
                { "Battery Saver", (CLsaveData.GetInstance().batterySaverEnabled ? "On":"Off") },
                { "Sound", (CLsaveData.GetInstance().soundEnabled ? "On":"Off") },
                { "Notifications", (CLsaveData.GetInstance().notificationsEnabled ? "On":"Off") },
                { "Ground Type", groundType }
            }
        );
    }
#region Game End
    /// <summary>
    /// Records the end-of-game summary. Every value comes from the caller; only controlMethod is
    /// converted, to its name.
    /// </summary>
    public void RecordEndResult( int numContinuesUsed, int score, int coinsCollected, int passengersCollected, int passengersDroppedOff, int passengersDisappointed, string trainName, int maxPassengers, float gameDuration, CLsaveData.e_controlMethod controlMethod )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "End",
            new Dictionary<string,object>
            {
                { "Num Continues Used", numContinuesUsed },
                { "Score", score },
                { "Coins Collected", coinsCollected },
                { "Passengers Collected", passengersCollected },
                { "Passengers Dropped Off", passengersDroppedOff },
                { "Passengers Disappointed", passengersDisappointed },
                { "Train Name", trainName },
                { "Train Max Passengers", maxPassengers },
                { "Game Duration", gameDuration },
                { "Control Method", controlMethod.ToString() }
            }
        );
    }
#endregion
    /// <summary>
    /// Records an unlock together with the player's lifetime totals at that moment, all supplied by
    /// the caller.
    /// </summary>
    public void RecordUnlock( int unlockID, string unlockName, int totalGamesPlayed, int totalGameTime, int totalDistanceTravelled, int bestScore )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "Unlock",
            new Dictionary<string,object>
            {
                { "Unlock ID", unlockID },
                { "Unlock Name", unlockName },
                { "Total Games Played", totalGamesPlayed },
                { "Total Game Time", totalGameTime },
                { "Total Distance Travelled", totalDistanceTravelled },
                { "Best Score", bestScore }
            }
        );
    }
    /// <summary>
    /// Records both the item counts for this purchase and the lifetime coin totals. The values are
    /// forwarded exactly as given; the method does not check that the total equals the sale plus FP
    /// figures.
    /// </summary>
    public void RecordPurchase( int coinDoublersPurchased, int coinTriplersPurchased, int disableAdsPurchased, int coinsPurchasedSale, int coinsPurchasedFP, int lifetimeCoinsPurchasedSale, int lifetimeCoinsPurchasedFP, int lifetimeCoinsPurchasedTotal, int lifetimeCoinsCollected )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "Purchase",
            new Dictionary<string,object>
            {
                { "Coin Doublers Purchased", coinDoublersPurchased },
                { "Coin Triplers Purchased", coinTriplersPurchased },
                { "Disable Ads Purchased", disableAdsPurchased },
                { "Coins Purchased (Sale)", coinsPurchasedSale },
                { "Coins Purchased (FP)", coinsPurchasedFP },
                { "Lifetime Coins Purchased (Sale)", lifetimeCoinsPurchasedSale },
                { "Lifetime Coins Purchased (FP)", lifetimeCoinsPurchasedFP },
                { "Lifetime Coins Purchased (Total)", lifetimeCoinsPurchasedTotal },
                { "Lifetime Coins Collected", lifetimeCoinsCollected }
            }
        );
    }
    /// <summary>
    /// Records one coin spend, with the caller's category and item strings and the running lifetime
    /// spend.
    /// </summary>
    public void RecordSpend( int coinsSpent, string purchaseType, string itemPurchased, int lifetimeCoinsSpent )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "Spend",
            new Dictionary<string,object>
            {
                { "Coins Spent", coinsSpent },
                { "Purchase Type", purchaseType },
                { "Item Purchased", itemPurchased },
                { "Lifetime Coins Spent", lifetimeCoinsSpent }
            }
        );
    }
    /// <summary>
    /// Compulsory is pinned to 0 and the rest follow as 1 to 3. The events still send these values
    /// by name, not by number.
    /// </summary>
    public enum AdViewReason
    {
        Compulsory = 0,
        Continue,
        Refuel,
        Repair
    };
    /// <summary>
    /// Records an ad that was shown, tagged with why it was offered.
    /// </summary>
    public void RecordAdView( AdViewReason adViewReason )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "AdView",
            new Dictionary<string,object>
            {
                { "Ad View Reason", adViewReason.ToString() }
            }
        );
    }
    /// <summary>
    /// Uses the same reason enum as RecordAdView, so failed and successful ad requests can be
    /// matched per reason.
    /// </summary>
    public void RecordAdNotAvailable( AdViewReason adViewReason )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "AdNotAvailable",
            new Dictionary<string,object>
            {
                { "Ad View Reason", adViewReason.ToString() }
            }
        );
    }
    /// <summary>
    /// Records the star count together with the rating status name from CLsaveData.
    /// </summary>
    public void RecordRating( int stars, CLsaveData.e_ratingStatus ratingStatus )
    {
        Analytics.CustomEvent
        (
            eventNamePrefix + "Rating",
            new Dictionary<string,object>
            {
                { "Stars", stars },
                { "Summary", ratingStatus.ToString() }
            }
        );
    }
    public void RecordPageOpen()
    {
    }
}
