/*
 * Runs the end-of-run mission panel. Show first pays out any finished missions, then RefreshShow
 * lays out up to three mission bars. RefreshShow also picks which purchase buttons and texts
 * appear, based on whether a mission is complete and which saved purchase flags are set. Button
 * listeners open a confirmation dialog keyed by a purchase label, and on success either add
 * missions or pay the completed missions again and invoke onWatchAdDone. _Update, called from
 * outside, redraws the refresh countdown and adds missions whose timer has run out. buttonState
 * keeps the active mission count from the last RefreshShow and gates adding.
 */
using UnityEngine;

public class GameUI_GameOverMission : MonoBehaviour
{
    [SerializeField]
    private  MissionBar[] missionsBar;

    [SerializeField]
    private  UnityEngine.UI.Text refTime;

    [SerializeField]
    private UnityEngine.UI.Text adButtonText,threeDayBuyButtonText,yongjiuBuyButtonText;

    [SerializeField]
    private UnityEngine.UI.Button adButton,threeDayBuyButton,yongjiuBuyButton,nextButton;

    [SerializeField]
    private AudioClip doubleGoldAudio,addMissionClip;

    public System.Action onWatchAdDone;
    /// <summary>
    /// cdTime is 60*60*24*3 = 259200 seconds, the length of the three-day reward window checked in
    /// RefreshShow; buttonState holds the active mission count, 0 to 3.
    /// </summary>
    private int buttonState,cdTime=60 * 60 * 24 * 3;

    private string timeFormat;

    private int autoAddMissionNum;

    /// <summary>
    /// Hides the panel and registers every button listener. Each call adds another listener to each
    /// button, so calling it twice would make one click run its handler twice.
    /// </summary>
    public void _Start ()
    {
      Hide ();
      threeDayBuyButton.gameObject.SetActive (true);
      yongjiuBuyButton.gameObject.SetActive (true);
      adButton.gameObject.SetActive (false);
      // The permanent button has two jobs. With no mission complete and fewer than three active,
      // it obtains missions, directly when missionWuxian is owned and through the purchase dialog
      // otherwise. Once a mission is complete, it buys the permanent reward doubling instead.
      this.yongjiuBuyButton.onClick.AddListener (delegate {
        Game.GetInstance ().PlayDefaultButtonSound ();
        if (!MissionsManager.Instance.IsMisssionComplete ()) {
          if (buttonState < 3) {
            if (CLsaveData.GetInstance ().missionWuxian) {
              // Passing false keeps missionRefreshTime unchanged, so a manual add does not restart
              // the automatic slot timer; the call returns false once three missions are saved.
              if (MissionsManager.Instance.OnAddActiveMission (false)) {
                RefreshShow ();
                Game.GetInstance ().PlaySound (addMissionClip);
              }
            } else {
              Game.GetInstance ().sencondComfirm.ShowSencondComfirm (IapAndroidData.IapAndroidLabel.renwuwuxian, (bool ret) => {
                if (ret) {
                  // After purchase, keep adding until all three slots are filled or an add fails.
                  while (MissionsManager.Instance._activeMission.Count < 3) {
                    if (MissionsManager.Instance.OnAddActiveMission (false)) {
                      RefreshShow ();
                      Game.GetInstance ().PlaySound (addMissionClip);
                    } else {
                      break;
                    }
                  }
                }
              });
            }
          }
        } else {
          // OnMissionsComplete(true) pays every completed mission again without removing it, which
          // is the doubling; hiding both buy buttons keeps it from being bought twice on this
          // screen. onWatchAdDone must be assigned, or Invoke throws.
          Game.GetInstance ().sencondComfirm.ShowSencondComfirm (IapAndroidData.IapAndroidLabel.yongjiurenwufabei, (bool ret) => {
            if (ret) {
              onWatchAdDone.Invoke ();
              MissionsManager.Instance.OnMissionsComplete (true);
              yongjiuBuyButton.gameObject.SetActive (false);
              threeDayBuyButton.gameObject.SetActive (false);
              Game.GetInstance ().PlaySound (doubleGoldAudio);
            }
                        });
        }

      });
      this.threeDayBuyButton.onClick.AddListener (delegate {
        Game.GetInstance ().sencondComfirm.ShowSencondComfirm (IapAndroidData.IapAndroidLabel.linshirenwufanbei, (bool ret) => {
            if (ret) {
              onWatchAdDone.Invoke ();
              MissionsManager.Instance.OnMissionsComplete (true);
              yongjiuBuyButton.gameObject.SetActive (false);
              threeDayBuyButton.gameObject.SetActive (false);
              // Stores the purchase moment as Unix seconds, the value RefreshShow subtracts from
              // the current time to see whether the three-day window is still open.
              CLsaveData.GetInstance ().preBuyThreedayMissionRewardTime = CurTimeSpan ();
              CLsaveData.GetInstance ().Save ();
              Game.GetInstance ().PlaySound (doubleGoldAudio);
            }
        });
      });
      // Removes completed missions without paying, since Show already paid them, and counts each
      // removal as map DoneMissions progress before leaving the game-over state.
      nextButton.onClick.AddListener (delegate {
        Debug.LogError ("--------click next button");
        Game.GetInstance ().PlayDefaultButtonSound ();
        MissionsManager.Instance.OnMissionsComplete (false, true);
        Game.GetInstance ().SetGameState (Game.e_gameState.GameOver_End);
        
      });
    }

    /// <summary>
    /// Seconds since the Unix epoch in UTC, truncated to int; compared against cdTime and
    /// preBuyThreedayMissionRewardTime.
    /// </summary>
    private int CurTimeSpan ()
    {
      return (int)System.Convert.ToInt64 ((System.DateTime.UtcNow - new System.DateTime (1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
    }

    /// <summary>
    /// Adds one mission on a successful result while fewer than three are shown; the sound plays
    /// whether or not the add succeeded.
    /// </summary>
    private void HandleShowVideoResult_add (bool result)
    {
      if (result == true) {
        if (buttonState < 3) {
          if (MissionsManager.Instance.OnAddActiveMission (false)) {
            RefreshShow ();
          }
          Game.GetInstance ().PlaySound (addMissionClip);
        }
      }
    }

    /// <summary>
    /// On success, pays completed missions again and hides the ad button so the doubling is granted
    /// once per showing.
    /// </summary>
    private void HandleShowVideoResult_double (bool result)
    {
      if (result == true) {
        onWatchAdDone.Invoke ();
        Game.GetInstance ().PlaySound (doubleGoldAudio);
        MissionsManager.Instance.OnMissionsComplete (true);
        adButton.gameObject.SetActive (false);
      }
    }

    /// <summary>
    /// Bars are hidden first, so slots left over from an earlier showing stay hidden when there are
    /// fewer missions now. Completed missions are paid once here, before any doubling purchase pays
    /// them again.
    /// </summary>
    public void Show ()
    {
      this.gameObject.SetActive (true);

      for (int i = 0; i < missionsBar.Length; i++)
        missionsBar [i].gameObject.SetActive (false);
      // The {0} placeholder receives the remaining refresh time formatted as hours, minutes and
      // seconds.
      timeFormat = "任务下次刷新时间\n{0}";
      MissionsManager.Instance.OnMissionsComplete (true);
      RefreshShow ();
      if (!CLsaveData.GetInstance ().disableAdsOwned)
        AdsManager.Instance.ShowGeneralInterstitial (null, cpAdsMode.EndScreen);

    }

    private void RefreshShow ()
    {
      var list = MissionsManager.Instance._activeMission;
      for (int i = 0; i < list.Count; i++) {
        // More missions than bars returns early, which also skips all the button logic below.
        if (i >= missionsBar.Length) {
          return;
        }
        missionsBar [i].gameObject.SetActive (true);
        missionsBar [i].Show (list [i], MissionBarStyle.GameOverUI);
      }
      buttonState = list.Count;
      // The countdown container is only visible while a slot is free.
      this.refTime.transform.parent.gameObject.SetActive (list.Count < 3);
      // Both buy buttons start visible, and the branches below hide whichever ones do not apply.
      yongjiuBuyButton.gameObject.SetActive (true);
      threeDayBuyButton.gameObject.SetActive (true);
      if (!MissionsManager.Instance.IsMisssionComplete ()) {
        if (buttonState < 3) {
          threeDayBuyButton.gameObject.SetActive (false);
          IapAndroidData.IpaAndroidItem yongjiuMissionReward = GameManager.GetInstance ().iapAndroidData.getIpaAndroidItem (IapAndroidData.IapAndroidLabel.renwuwuxian);
          // With missionWuxian owned, the button shows a refresh text and no countdown; otherwise
          // it offers the purchase and shows the time until the next free slot.
          if (CLsaveData.GetInstance ().missionWuxian) {
            this.yongjiuBuyButtonText.text = string.Format (SmartLocalization.LanguageManager.Instance.GetTextValue ("gameover.refresh"), yongjiuMissionReward.price);
            refTime.text = string.Empty;
          } else {            
            yongjiuBuyButtonText.text = string.Format (SmartLocalization.LanguageManager.Instance.GetTextValue ("gameover.yongjiuGetMission"), yongjiuMissionReward.price);
            refTime.text = string.Format (timeFormat, CLutil.Format_HHMMSS_TW (MissionsManager.Instance.GetRefreshTime ()));
            refTime.text = refTime.text.Replace ("\\n", "\n");
          }
        } else {        
          yongjiuBuyButton.gameObject.SetActive (false);
          threeDayBuyButton.gameObject.SetActive (false);
        }
      } else if (CLsaveData.GetInstance ().yongjiuMissonReward) {
        yongjiuBuyButton.gameObject.SetActive (false);
        threeDayBuyButton.gameObject.SetActive (false);
        onWatchAdDone.Invoke ();
        Game.GetInstance ().PlaySound (doubleGoldAudio);
        MissionsManager.Instance.OnMissionsComplete (true);
      } else if (CLsaveData.GetInstance ().buyThreeDayMissonReward) {
        // Example: bought at T and now T+100000 gives 259200-100000 = 159200, still positive, so
        // the doubling is applied; at T+300000 the result is negative, the flag is cleared and the
        // buy buttons are offered again.
        int countDownTime = cdTime - (CurTimeSpan () - CLsaveData.GetInstance ().preBuyThreedayMissionRewardTime);
        if (countDownTime > 0) {
          threeDayBuyButton.gameObject.SetActive (false);
          yongjiuBuyButton.gameObject.SetActive (false);
          onWatchAdDone.Invoke ();
          Game.GetInstance ().PlaySound (doubleGoldAudio);
          MissionsManager.Instance.OnMissionsComplete (true);
        } else {
          CLsaveData.GetInstance ().buyThreeDayMissonReward = false;
          showMissionRewardBuyButton();
        }
      } else {
        showMissionRewardBuyButton();
      }
    }

    /// <summary>
    /// Only sets the two button texts with their prices; visibility was already set to active
    /// earlier in RefreshShow.
    /// </summary>
    private void showMissionRewardBuyButton(){
      IapAndroidData.IpaAndroidItem yongjiuMissionReward = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(IapAndroidData.IapAndroidLabel.yongjiurenwufabei);
      yongjiuBuyButtonText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("gameover.YongjiuDoubleReward"), yongjiuMissionReward.price);
      IapAndroidData.IpaAndroidItem threedayMissionReward = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(IapAndroidData.IapAndroidLabel.linshirenwufanbei);
      threeDayBuyButtonText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("gameover.threeDayDoubleReward"), threedayMissionReward.price);
    }

    /// <summary>
    /// With missionWuxian the countdown is blanked and no automatic adding happens here. Otherwise,
    /// each automatic add resets missionRefreshTime. For example, 15000 elapsed seconds gives
    /// 15000/7200 = 2 attempts this frame and 0 on the next.
    /// </summary>
    public void _Update (float deltaTime)
    {
      if (CLsaveData.GetInstance ().missionWuxian) {
        this.refTime.text = string.Empty;
      } else {
        if (buttonState < 3) {
          refTime.text = string.Format (timeFormat, CLutil.Format_HHMMSS_TW (MissionsManager.Instance.GetRefreshTime ()));
          refTime.text = refTime.text.Replace ("\\n", "\n");
        }
        autoAddMissionNum = MissionsManager.Instance.GetAutoAddMissionNum ();
        for (int i = 0; i < autoAddMissionNum; i++)
          if (MissionsManager.Instance.OnAddActiveMission ())
            RefreshShow ();
      }
    }

    public void Hide ()
    {
      this.gameObject.SetActive (false);
    }

    public void SetCloseGameState (Game.e_gameState _closeGameState)
    {

    }

    public void HandleBackButton ()
    {
    }
}
