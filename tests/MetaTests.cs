/*
 * Runs the whole game through start-up, save loading, settings, language choice, the rating
 * dialog, reminder scheduling, time zones, pause and the debug menu, and checks the live objects
 * and the save. Each test starts the game with the inherited StartGame and presses UI handlers by
 * name with Call. It moves time and input with HostStart's Wait, Frames, Key, Tap and Command, and
 * often starts again to see what the save kept. ReturningPlayer, OpenSettings, CloseSettings and
 * RunTo put the game into a known state first, and OpenSettings must be paired with CloseSettings.
 * Every test ends by asserting that the engine loop recorded no exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UTNotifications;
using Xunit;

/// <summary>Start-up, save data, settings, language, rating, notifications and pause.</summary>
public class MetaTests : GameTest
{
	/// <summary>A player past the tutorial (the skip button, saved), started anew, with the start
	/// screen's two button tips dismissed by the back button.</summary>
	private Game ReturningPlayer()
	{
		// The first start is the tutorial. Skipping it and saving means the second StartGame loads
		// a save that is already past the tutorial.
		StartGame();
		Call("GameUI_StartScreen.OnSkipTutorialButtonPressed");
		CLsaveData.GetInstance().Save();
		Game game = StartGame();
		// Each tip needs time to appear before Escape can dismiss it. There are two presses for
		// the two tips, with a wait before each so that tip is showing.
		HostStart.Wait(3f);
		HostStart.Key("Escape");
		HostStart.Wait(3f);
		HostStart.Key("Escape");
		HostStart.Wait(1.5f);
		// CanStartGame must be true on return, so callers can tap or open settings straight away.
		Assert.True(game.gameUI_startScreen.CanStartGame());
		return game;
	}

	private static Game OpenSettings()
	{
		Call("GameUI_StartScreen.OnSettingsButtonPressed");
		// The state is checked two frames after the handler, so the change to Settings must be in
		// place by then.
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.Settings, Game.GetInstance().gameState);
		return Game.GetInstance();
	}

	/// <summary>The close button, then the end of its disappear clip.</summary>
	private static void CloseSettings()
	{
		Call("GameUI_Settings.OnSettingsCloseButtonPressed");
		HostStart.Frames(2);
		// The close handler alone only starts the clip. Its completion handler is called directly
		// instead of waiting for the clip, and callers check the state they come back to only
		// after this.
		Call("GameUI_Settings.onDisappearAnimationCompleted");
		HostStart.Frames(2);
	}

	/// <summary>A tap on the start screen, then frames until this run has gone that far.</summary>
	private static Game RunTo(int distance)
	{
		Game game = Game.GetInstance();
		// A tap at 540,960 starts the run from the start screen, and the state must be Playing at
		// once.
		HostStart.Tap(540, 960);
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		// The loop waits one second at a time and stops at 200 tries, so a stuck train cannot hang
		// the test.
		for (int s = 0; s < 200 && game.distanceTravelledThisGame < distance; s++) HostStart.Wait(1f);
		// Still Playing means the run did not end on the way. The distance itself is not asserted,
		// so after 200 tries the caller may get a shorter run.
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		return game;
	}

	private static string TextOf(string path)
	{
		// GameObject.Find takes a full hierarchy path. A path that matches nothing makes this line
		// fail instead of giving an empty text.
		return GameObject.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void StartUpWaitsForTalkwebThenBuildsANewGameAndASecondStartFindsIt()
	{
		// The next SDK init is set to answer failure, so start-up must stop in Uninitialised until
		// the callback is called with "1".
		Talkweb.TalkwebActivity.TestInitFailsNext();
		HostStart.StartGame(saveDir);
		HostStart.Wait(2f);
		Game game = Game.GetInstance();
		Assert.Equal(Game.e_gameState.Uninitialised, game.gameState); // Talkweb's init answered "0"
		// Calling the init callback by hand with "1" moves the game on to Loading.
		Call("TalkwebSdkCtrl.initCb", "1");
		Assert.Equal(Game.e_gameState.Loading, game.gameState);
		HostStart.Wait(2f);
		// The splash and the start screen's buttons finish on clip events, so their handlers are
		// called directly to complete start-up.
		Call("CLsplashImages.OnAnimDone");
		Call("GameUI_StartScreen.OnButtonsAppear");
		HostStart.Frames(10);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.True(game.isTutorial);

		// train.json read through LoadManager's JSONObject into the scene's TrainTypes
		JsonElement row0 = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/gameData/train.json"))).RootElement[0];
		// The starter train must match the first row of the train.json copied next to the tests.
		// unlockID is stored there as a string, hence int.Parse.
		TrainTypes.TrainType starter = CLsaveData.GetInstance().currentTrain.trainType;
		Assert.Equal(row0.GetProperty("trainNameKey").GetString(), starter.trainNameKey);
		Assert.Equal(int.Parse(row0.GetProperty("unlockID").GetString()), starter.unlockID);
		Assert.Equal(0, starter.trainID);
		Assert.Single(CLsaveData.GetInstance().ownedTrains);
		// A new save begins with missions 0, 1 and 2 active and two map missions, 80000 and 80003.
		// Each of these must exist in the map mission data.
		Assert.Equal(new[] { 0, 1, 2 }, MissionsManager.Instance._activeMission.Select(m => m.id));
		Assert.Equal(0, CLsaveData_tw.Instance.curGroundId);
		Assert.All(CLsaveData_tw.Instance.mapMissions.Keys, id => Assert.Contains(id, GameManager.GetInstance().mapMissionData.mapMissionaTypesDic.Keys));
		Assert.Equal(new[] { 80000, 80003 }, CLsaveData_tw.Instance.mapMissions.Keys.OrderBy(k => k));

		// the tutorial skipped and the station opened a minute ago, saved; a new start finds both
		Call("GameUI_StartScreen.OnSkipTutorialButtonPressed");
		// With openCount 1 and preOpenTime 60 s in the past, the station is still closed on the
		// next start, so canOpen is false and the countdown shows.
		CLsaveData.GetInstance().openCount = 1;
		CLsaveData.GetInstance().preOpenTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
		CLsaveData.GetInstance().Save();
		game = StartGame();
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.False(game.isTutorial);
		Assert.Equal(3, CLsaveData.GetInstance().totalGamesPlayed);
		Assert.False(game.canOpen);
		// the start screen's countdown: a coroutine that writes its text from the language file each frame
		Text cd = game.gameUI_startScreen.cd;
		Assert.True(cd.gameObject.activeInHierarchy);
		// The pattern allows minute 08 or 09, so a start that crosses a minute boundary still
		// passes.
		Assert.Matches(new Regex(@"^Opens in 0:0[89]:\d\d$"), cd.text);
		// Clearing the text and stepping one frame shows the coroutine rewrites it on every frame,
		// not once.
		cd.text = "";
		HostStart.Frames(1);
		Assert.StartsWith("Opens in 0:0", cd.text);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void CoinsAreSavedAndComeBackOnANewStartAndABadSaveStartsAfresh()
	{
		StartGame();
		// A new save holds 100 coins.
		Assert.Equal(100, CLsaveData.GetInstance().money);
		CLsaveData.GetInstance().AddMoney(250, true, false);
		CLsaveData.GetInstance().Save();

		StartGame();
		Assert.Equal(350, CLsaveData.GetInstance().money);
		// The HUD text must show the loaded amount as well as the save field.
		Assert.Equal("350", TextOf("/UI/Game/gameUI/moneyUI/text"));

		PlayerPrefs.SetInt("ch", 6); // a save version this game does not know
		PlayerPrefs.Save();
		StartGame();
		Assert.Equal(100, CLsaveData.GetInstance().money);
		// The unknown version makes the save start afresh at 100 coins, and the version key is
		// written back as 5.
		Assert.Equal(5, PlayerPrefs.GetInt("ch"));

		CLsaveData.GetInstance().AddMoney(250, true, false);
		CLsaveData.GetInstance().Save();
		// PlayerPrefs are kept as a JSON file in saveDir. Cutting it to half its length leaves a
		// truncated text behind.
		string file = Path.Combine(saveDir, "PlayerPrefs.json");
		File.WriteAllText(file, File.ReadAllText(file).Substring(0, (int)new FileInfo(file).Length / 2)); // a cut file
		Game game = StartGame();
		// A truncated store is treated like no save: coins go back to 100, the tutorial runs again
		// and the language comes from the system.
		Assert.Equal(100, CLsaveData.GetInstance().money);
		Assert.True(game.isTutorial);
		Assert.Equal("en-GB", SmartLocalization.LanguageManager.Instance.LoadedLanguage); // the system language
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void SettingsTogglesChangeTheirTextsTheGameAndTheSave()
	{
		ReturningPlayer();
		OpenSettings();
		Assert.Equal("Mute: No", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));
		Call("GameUI_Settings.OnMuteButtonPressed");
		Assert.Equal("Mute: Yes", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));
		// Muting sets the global listener volume to 0, not only the button text.
		Assert.Equal(0f, AudioListener.volume);
		Call("GameUI_Settings.OnControlsButtonPressed");
		Assert.Equal("Buttons", TextOf("/UI/Settings/settingsUI/settingsControlsButtonText"));
		Call("GameUI_Settings.OnControlsButtonPressed");
		Call("GameUI_Settings.OnControlsButtonPressed");
		Call("GameUI_Settings.OnControlsButtonPressed");
		Assert.Equal("Buttons", TextOf("/UI/Settings/settingsUI/settingsControlsButtonText")); // Swipe, Buttons, Arrows, round again

		// Losing focus schedules reminders while notifications are on. Turning them off clears
		// what was scheduled, and a later focus loss schedules nothing.
		HostStart.Command("focus false");
		Assert.NotEmpty(Manager.Instance.scheduled);
		Call("GameUI_Settings.OnNotificationsButtonPressed");
		Assert.Equal("Notifications: Off", TextOf("/UI/Settings/settingsUI/settingsNotificationsButtonText"));
		Assert.Empty(Manager.Instance.scheduled);
		HostStart.Command("focus false");
		Assert.Empty(Manager.Instance.scheduled);
		// Focus is given back before the next button.
		HostStart.Command("focus true");
		Call("GameUI_Settings.OnBatterySaverButtonPressed");
		Assert.Equal("Battery saver: On", TextOf("/UI/Settings/settingsUI/settingsBatterySaverButtonText"));

		CloseSettings();
		Assert.Equal(Game.e_gameState.StartScreen, Game.GetInstance().gameState);

		// Volume is set back to 1 by hand, so a zero after the next start can only come from the
		// saved mute flag.
		AudioListener.volume = 1f;
		StartGame();
		Assert.False(CLsaveData.GetInstance().soundEnabled);
		Assert.Equal(0f, AudioListener.volume);
		// Four presses from Swipe came round to Buttons, which the save holds as TurnButtons.
		Assert.Equal(CLsaveData.e_controlMethod.TurnButtons, CLsaveData.GetInstance().controlMethod);
		Assert.False(CLsaveData.GetInstance().notificationsEnabled);
		Assert.Equal(30, Application.targetFrameRate); // the saver holds after the start's performance check
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ALanguageChosenInSettingsChangesTheTextsShownAfterAndIsKept()
	{
		ReturningPlayer();
		OpenSettings();
		Assert.Equal("Mute: No", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));
		// The language's texts are checked only after settings has been closed and opened again.
		Call("GameUI_Language.OnLanguageSelectButtonPressed", "zh");
		CloseSettings();
		OpenSettings();
		Assert.Equal("静音：否", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));
		Assert.Equal("通知：开", TextOf("/UI/Settings/settingsUI/settingsNotificationsButtonText"));

		StartGame();
		// The next start loads the saved language.
		Assert.Equal("zh", SmartLocalization.LanguageManager.Instance.LoadedLanguage);
		Call("GameUI_StartScreen.OnSettingsButtonPressed");
		Assert.Equal("静音：否", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));

		Call("GameUI_Language.OnLanguageSelectButtonPressed", "en"); // the short code reaches its regional file
		CloseSettings();
		OpenSettings();
		Assert.Equal("Mute: No", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheRatingDialogFollowsAQualifyingGameAndIsAnsweredOnceForGood()
	{
		ReturningPlayer();
		// Ten recorded end results give the save a history of past games.
		for (int i = 0; i < 10; i++) CLsaveData.GetInstance().RecordEndResult(100, 0, 0, 0); // ten past games
		Assert.False(Game.GetInstance().TryToShowRatingDialog()); // nothing run yet in this game

		// A run of 80 then a quit through pause goes to the missions screen, and the next button
		// goes to the end screen.
		RunTo(80);
		Call("GameUI_Game.OnPauseButtonPressed");
		Call("GameUI_Game.OnPauseQuitButtonPressed");
		Assert.Equal(Game.e_gameState.GameOver_Missions, Game.GetInstance().gameState);
		Call("GameUI_GameOverMission.nextButton");
		Assert.Equal(Game.e_gameState.GameOver_End, Game.GetInstance().gameState);
		HostStart.Wait(8f); // after the progress panel and the screenshot's 3 s
		CLratingDialog dialog = Find<CLratingDialog>();
		Assert.NotNull(dialog);

		HostStart.Key("Escape"); // the back button leaves a rating dialog alone
		HostStart.Frames(2);
		// Unity's overloaded == makes a destroyed dialog compare equal to null. This checks the
		// dialog survived and still shows its first stage.
		Assert.True(dialog != null && dialog.stage1UI.activeSelf);
		// A five-star answer leads to the 4–5 star second stage.
		Call("CLratingDialog.OnRatingButtonPressed", "5");
		Assert.True(dialog.stage2UI_45star.activeSelf);
		Call("CLratingDialog.OnRateAcceptButtonPressed");
		HostStart.Frames(2);
		// Accepting destroys the dialog and records High_Rated. From then on TryToShowRatingDialog
		// refuses, even though a qualifying game has just ended.
		Assert.True(dialog == null);
		Assert.Equal(CLsaveData.e_ratingStatus.High_Rated, CLsaveData.GetInstance().ratingStatus);
		Assert.False(Game.GetInstance().gameUI_dialogManager.IsDialogVisible());
		Assert.False(Game.GetInstance().TryToShowRatingDialog());

		StartGame(); // the app closed at once and started again: the answer is kept
		Assert.Equal(CLsaveData.e_ratingStatus.High_Rated, CLsaveData.GetInstance().ratingStatus);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void LeavingTheAppSchedulesRemindersInTheLoadedLanguage()
	{
		ReturningPlayer();
		// The reminder texts are English because the loaded language is.
		HostStart.Command("focus false");
		var texts = Manager.Instance.scheduled.Select(n => n.text).ToList();
		Assert.Contains("Come back for a free gift", texts);
		Assert.Equal(3, texts.Count(t => t == "Your trains miss you")); // one per random timing
		Assert.All(Manager.Instance.scheduled.Where(n => n.text == "Your trains miss you"), n => Assert.True(n.triggerInSeconds > 86400 - 3600)); // a release build: the production period, a day
		// No reminder fires within its first minute.
		Assert.All(Manager.Instance.scheduled, n => Assert.True(n.triggerInSeconds >= 60));
		// IDs must be unique across the whole scheduled list.
		Assert.Equal(Manager.Instance.scheduled.Count, Manager.Instance.scheduled.Select(n => n.id).Distinct().Count());
		int count = Manager.Instance.scheduled.Count;

		// Regaining focus and then losing it again must leave the same count.
		HostStart.Command("focus true");
		HostStart.Command("focus false"); // again: replaced, not stacked
		Assert.Equal(count, Manager.Instance.scheduled.Count);
		Assert.Empty(EngineLoop.Exceptions);
	}

	/// <summary>The app starts anew (its time is read afresh) in the given time zone.</summary>
	private static void InTimeZone(string zone)
	{
		// On Unix, .NET builds the local zone from TZ. ClearCachedData makes TimeZoneInfo.Local
		// read it again.
		Environment.SetEnvironmentVariable("TZ", zone);
		TimeZoneInfo.ClearCachedData();
		// CLutil caches its epoch behind a private static flag. Resetting the flag through
		// reflection makes the next time read work it out in the new zone; if the field is
		// renamed, GetField returns null and this line throws.
		typeof(CLutil).GetField("epochSet", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
	}

	[Fact]
	public void TheFreeGiftsWaitHoldsWhenThePlayerComesBackInAnotherTimeZone()
	{
		// The original TZ is put back in finally so later tests run in their own zone. A null
		// original removes the variable.
		string zone = Environment.GetEnvironmentVariable("TZ");
		try
		{
			InTimeZone("UTC");
			// One played game with the free gift just collected, so its wait is running.
			StartPlayedOnce(save => save.RecordCollectFreeGift());
			int wait = Save.GetTimeToFreeGift();
			// More than a minute is left, so the lower bound below stays above zero.
			Assert.True(wait > 60);
			InTimeZone("Asia/Shanghai"); // eight hours ahead
			StartGame();
			// After restarting eight hours ahead, the wait may shrink only by the seconds that
			// passed, at most 60. It must not move by the zone offset.
			Assert.InRange(Save.GetTimeToFreeGift(), wait - 60, wait);
		}
		finally
		{
			InTimeZone(zone);
		}
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void PauseFreezesTheRunAndResumeCountsDownBackToPlaying()
	{
		ReturningPlayer();
		Game game = RunTo(5);
		Call("GameUI_Game.OnPauseButtonPressed");
		Assert.Equal(Game.e_gameState.Paused, game.gameState);
		Assert.True(game.gameUI_pause.pauseBackground.activeInHierarchy);
		Assert.True(AudioListener.pause);
		// Pause sets timeScale to 0, so three seconds of Wait must leave the distance unchanged.
		Assert.Equal(0f, Time.timeScale);
		int distance = game.distanceTravelledThisGame;
		HostStart.Wait(3f);
		Assert.Equal(distance, game.distanceTravelledThisGame);

		// The same button resumes, through AboutToContinue and a 3, 2, 1 countdown. After 1.1 s it
		// shows 2, and 2 s more reaches Playing with sound and time running again.
		Call("GameUI_Game.OnPauseButtonPressed");
		Assert.Equal(Game.e_gameState.AboutToContinue, game.gameState);
		Assert.False(game.gameUI_pause.pauseBackground.activeInHierarchy);
		Assert.Equal("3", game.gameUI_aboutToContinue.aboutToContinueText.text);
		HostStart.Wait(1.1f);
		Assert.Equal("2", game.gameUI_aboutToContinue.aboutToContinueText.text);
		HostStart.Wait(2f);
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		Assert.False(AudioListener.pause);
		Assert.Equal(1f, Time.timeScale);
		HostStart.Wait(3f);
		Assert.True(game.distanceTravelledThisGame > distance);

		// leaving the app mid-run pauses; the back button resumes
		HostStart.Command("focus false");
		// Focus loss and the pause command together pause a running game.
		HostStart.Command("pause true");
		Assert.Equal(Game.e_gameState.Paused, game.gameState);
		HostStart.Command("pause false");
		HostStart.Command("focus true");
		// Escape while paused resumes the same way the pause button does.
		HostStart.Key("Escape");
		Assert.Equal(Game.e_gameState.AboutToContinue, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AHiddenScreenGetsNoUpdateUntilItIsShown()
	{
		Game game = StartGame();
		FruityReel[] reels = game.gameUI_fruity.reels;
		HostStart.Wait(1f);
		Assert.All(reels, r => Assert.Equal(0f, r.content.anchoredPosition.y)); // never placed: no Update
		// Switching to Fruity shows the screen, and one frame of Update must move at least one
		// reel.
		game.SetGameState(Game.e_gameState.Fruity);
		HostStart.Frames(1);
		Assert.Contains(reels, r => r.content.anchoredPosition.y != 0f);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void SettingsOpensTheLanguageScreenWhoseChoiceShowsInSettingsOnReturn()
	{
		ReturningPlayer();
		OpenSettings();
		Call("GameUI_Settings.OnLanguageButtonPressed");
		// The end of the settings disappear clip hands over to the language screen and hides
		// settings.
		Call("GameUI_Settings.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.Language, Game.GetInstance().gameState);
		Assert.True(Find<GameUI_Language>().languageUI.activeInHierarchy);
		Assert.False(Find<GameUI_Settings>().settingsUI.activeInHierarchy);

		Call("GameUI_Language.OnLanguageSelectButtonPressed", "zh");
		// Closing the language screen and finishing its clip returns to Settings, now showing the
		// zh texts.
		Call("GameUI_Language.OnLanguageCloseButtonPressed");
		Call("GameUI_Language.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.Settings, Game.GetInstance().gameState);
		Assert.Equal("静音：否", TextOf("/UI/Settings/settingsUI/settingsMuteButtonText"));
		CloseSettings();
		Assert.Equal(Game.e_gameState.StartScreen, Game.GetInstance().gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheDebugMenusUnlockUnlocksTheNextObjectiveAndItsTextsCloseWithIt()
	{
		Game game = StartGame();
		Call("GameUI_StartScreen.OnDebugMenuButtonPressed");
		HostStart.Frames(2);
		// ScreenText lists the visible texts as "path: text".
		Assert.Contains("/UI/DebugMenu/debugMenuUI/unlockNextButtonText: Unlock Now: Desert", HostStart.ScreenText());

		Call("GameUI_DebugMenu.OnUnlockNextButtonPressed");
		// Unlocking makes ID 1 unlocked, and the button then names the next objective.
		Assert.True(Save.IsUnlocked(1));
		Assert.Contains("Unlock Now: Express", HostStart.ScreenText());

		Call("GameUI_DebugMenu.OnDebugMenuCloseButtonPressed");
		// Two seconds let the close clip finish, after which no debug text is on screen.
		HostStart.Wait(2f);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.DoesNotContain("debugMenuUI", HostStart.ScreenText());
		Assert.Equal(101, Save.currentLongTermUnlockID);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
