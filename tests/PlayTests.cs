/*
 * Plays whole runs with the inherited GameTest helpers and HostStart's time, tap, swipe and key
 * controls, and checks what each run does to the game state, the screen texts and the save. Reach
 * and CrashAtTheEdge move a run forward by waiting in bounded steps, so a train that never gets
 * there ends the loop and the next assert fails instead of the test hanging.
 * RunToTheContinueScreen and ShortRunToGameOverEnd go past the tutorial into the two game-over
 * paths: one run long enough for a continue and one too short. Several tests start the game again
 * to read what the game over saved. Each test asserts that the engine loop recorded no exceptions.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A run, game over and continue, missions, the tutorial, the free gift and the slot machine.</summary>
public class PlayTests : GameTest
{
	// // helpers // //

	/// <summary>Runs until the train's front reaches a thing on the ground ahead, then triggers it.</summary>
	private static void Reach(Component thing)
	{
		Train train = Game.GetInstance().train;
		// The loop waits a quarter second at a time, at most 400 times (100 s of game time), until
		// the front is within one unit of the thing.
		for (int i = 0; i < 400 && train.GetFrontZ() < thing.transform.position.z - 1f; i++) HostStart.Wait(0.25f);
		// The thing is triggered whether or not the loop reached it, so a caller that gives up
		// early still fires it.
		Trigger(thing);
	}

	/// <summary>Swipes left, which runs the track into the ground's edge, and waits for the train to catch the buffer.</summary>
	private static void CrashAtTheEdge()
	{
		Game game = Game.GetInstance();
		// The loop waits up to 30 s in half-second steps for the state to leave Playing. In the
		// tutorial a crash leaves the state at Playing, so there the loop runs its full 30 s.
		HostStart.Swipe("left");
		for (int i = 0; i < 60 && game.gameState == Game.e_gameState.Playing; i++) HostStart.Wait(0.5f);
	}

	// // jobs // //

	[Fact]
	public void RunStartsOnATapTheTrainMovesAndASwipeTurnsTheTrack()
	{
		Game game = StartGame();
		TapToStart();
		Assert.Equal(Game.e_gameState.Playing, game.gameState);

		// Train and TrackList sit on the same object as Game.
		Train train = game.GetComponent<Train>();
		TrackList track = game.GetComponent<TrackList>();
		// After eight seconds the train is moving. One more second must raise both its front z and
		// the distance, and the HUD must show the new distance.
		HostStart.Wait(8f);
		float front = train.GetFrontZ();
		int distance = game.distanceTravelledThisGame;
		HostStart.Wait(1f);
		Assert.True(train.GetFrontZ() > front);
		Assert.True(game.distanceTravelledThisGame > distance);
		Assert.Contains("/UI/Game/gameUI/distanceUI/text: " + game.distanceTravelledThisGame, HostStart.ScreenText());

		// A left swipe turns the track's end to 270 degrees and carries it to negative x.
		HostStart.Swipe("left");
		HostStart.Wait(1.5f);
		Vector3 end; float rot;
		track.GetTrackEndPositionAndRotation(out end, out rot);
		Assert.Equal(Game.e_direction.Left, game.currentDirection);
		Assert.Equal(270f, rot);
		Assert.True(end.x < 0f);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ACoinPickupAddsItsCoinsOnce()
	{
		Game game = PassTutorial();
		TapToStart();
		Assert.False(game.isTutorial);
		HostStart.Wait(3f);
		// The first coin pickup found in the scene is triggered directly instead of being reached.
		Pickup coin = Array.Find(UnityEngine.Object.FindObjectsOfType<Pickup>(), p => p.pickupType == Pickup.PickupType.Coin);
		Assert.NotNull(coin);
		int money = Save.money;

		Trigger(coin);
		HostStart.Frames(10);
		Assert.True(coin == null); // taken off the ground, so no second touch
		// One coin adds one to money and to this game's collected count.
		Assert.Equal(money + 1, Save.money);
		Assert.Equal(1, game.moneyCollectedThisGame);
		Assert.Empty(EngineLoop.Exceptions);
	}

	/// <summary>After the tutorial: a run long enough to earn a continue, into the edge: the continue screen.</summary>
	private Game RunToTheContinueScreen()
	{
		Game game = PassTutorial();
		TapToStart();
		HostStart.Wait(55f); // straight on, past the distance a continue needs
		// continueMinScore is the distance at or above which a crash offers a continue. Shorter
		// runs go straight to the missions screen.
		Assert.True(game.distanceTravelledThisGame >= game.continueMinScore);
		CrashAtTheEdge();
		Assert.Equal(Game.e_gameState.GameOver_Continue, game.gameState);
		return game;
	}

	[Fact]
	public void ACrashOffersAContinueThatPlaysOnAndLettingItRunOutEndsTheGame()
	{
		Game game = RunToTheContinueScreen();
		int money = Save.money;
		// Three seconds into the continue screen, the coin continue costs 100 and puts the train
		// into StartingToReverse.
		HostStart.Wait(3f);
		Call("GameUI_GameOverContinue.OnContinueCoinsButtonPressed");
		HostStart.Wait(1f);
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		Assert.Equal(money - 100, Save.money);
		Assert.Equal(Train.e_trainState.StartingToReverse, game.GetComponent<Train>().trainState);

		// the second crash: a continue is still offered, now left to run out
		Train train = game.GetComponent<Train>();
		// The loop waits up to 20 s for the reverse to finish.
		for (int i = 0; i < 40 && train.trainState != Train.e_trainState.Normal; i++) HostStart.Wait(0.5f);
		Assert.Equal(Train.e_trainState.Normal, train.trainState); // reversed back and running on
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		CrashAtTheEdge();
		Assert.Equal(Game.e_gameState.GameOver_Continue, game.gameState);
		int gamesPlayed = Save.totalGamesPlayed;
		// Left alone for 13 s, the continue countdown runs out. It goes to missions and counts one
		// more game played.
		HostStart.Wait(13f);
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		Assert.Equal(gamesPlayed + 1, Save.totalGamesPlayed);

		Call("GameUI_GameOverMission.nextButton");
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.GameOver_End, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	/// <summary>After the tutorial: a short run into the edge, which has no continue, and on to the end screen.</summary>
	private Game ShortRunToGameOverEnd()
	{
		Game game = PassTutorial();
		TapToStart();
		// Eight seconds is under continueMinScore, so the crash skips the continue screen.
		HostStart.Wait(8f);
		CrashAtTheEdge();
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		Call("GameUI_GameOverMission.nextButton");
		HostStart.Wait(1.5f);
		Assert.Equal(Game.e_gameState.GameOver_End, game.gameState);
		return game;
	}

	[Fact]
	public void MissionProgressIsSavedAtGameOverAndAFinishedMissionPaysItsReward()
	{
		Game game = PassTutorial();
		TapToStart();
		// mission 1 of a new save: travel 200 in one run; mission 2: collect 30 coins over all runs
		HostStart.Wait(4f);
		// One coin counts towards mission 2.
		Pickup coin = Array.Find(UnityEngine.Object.FindObjectsOfType<Pickup>(), p => p.pickupType == Pickup.PickupType.Coin);
		Trigger(coin);
		// The loop waits up to 200 s in half-second steps to pass 200 for mission 1.
		for (int i = 0; i < 400 && game.distanceTravelledThisGame < 200; i++) HostStart.Wait(0.5f);
		int money = Save.money;
		CrashAtTheEdge();
		Assert.Equal(Game.e_gameState.GameOver_Continue, game.gameState);
		HostStart.Wait(13f); // no continue taken
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		// A value of -100 marks mission 1 as finished. Mission 2 holds the one coin collected.
		Assert.Equal(-100f, CLsaveData_tw.Instance.activeMissions[1]); // finished
		Assert.Equal(1f, CLsaveData_tw.Instance.activeMissions[2]);
		Assert.Contains("Travel 200 m", HostStart.ScreenText());
		Assert.Equal(money + 50, Save.money); // its reward, paid as the screen shows

		Call("GameUI_GameOverMission.nextButton");
		HostStart.Wait(1.5f);
		Assert.Equal(Game.e_gameState.GameOver_End, game.gameState);
		Assert.False(CLsaveData_tw.Instance.activeMissions.ContainsKey(1)); // taken off, not paid again
		Assert.Equal(money + 50, Save.money);

		// the next session reads what the game over saved, and the start screen's missions button shows it
		Call("GameUI_GameOverEnd.OnRestartButtonPressed");
		HostStart.Wait(3f);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		game = StartGame();
		Assert.Equal(1f, CLsaveData_tw.Instance.activeMissions[2]);
		Assert.False(CLsaveData_tw.Instance.activeMissions.ContainsKey(1));
		Call("GameUI_StartScreen.OnMissionButtonPressed");
		Assert.Equal(Game.e_gameState.Missions, game.gameState);
		Assert.Contains("Collect 30 coins", HostStart.ScreenText());
		Call("GameUI_Missions.OnCloseButtonPressed");
		Call("GameUI_Missions.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheFirstRunIsTheTutorialAndItsEndTriggerCompletesIt()
	{
		Game game = StartGame();
		TapToStart();
		Assert.True(game.isTutorial);
		// The tutorial starts on ground type 0.
		Assert.Equal(0, game.startGroundType);
		// The end tip is triggered directly, which finishes the tutorial without running to it.
		Trigger(Tip(TutorialTrigger.TutorialNum.End));
		HostStart.Wait(3f);
		Assert.Contains(": Tutorial complete", HostStart.ScreenText());
		DismissDialog();
		HostStart.Wait(3f);

		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Equal(1, Save.totalTutorialCompletions);
		Assert.Equal(1, Save.totalGamesPlayed);
		// The buttons-appear clip event is called by hand. The two start-screen tips must then be
		// dismissed before a tap can start a run.
		Call("GameUI_StartScreen.OnButtonsAppear");
		DismissDialog();
		DismissDialog();
		TapToStart();
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		Assert.False(game.isTutorial);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheFreeGiftIsRevealedByItsClipEventsAndAddsItsCoinsOnce()
	{
		Game game = ShortRunToGameOverEnd();
		// The gift is ready at once on a save that has never collected one.
		Assert.Equal(0, Save.GetTimeToFreeGift());
		HostStart.Wait(1f);
		UnityEngine.Random.InitState(1); // the box holds the coins
		Call("GameUI_GameOverEnd.OnTimedFreeGiftButtonPressed");
		HostStart.Wait(1f);
		Assert.Equal(Game.e_gameState.FreeGift, game.gameState);
		int money = Save.money;

		// The box clip's events are called directly. Reveal shows the prize, and finish pays it
		// and returns to the end screen with the next gift's wait running.
		Call("CLgiftBox.OnGiftRevealed");
		Assert.Contains("100 coins", HostStart.ScreenText());
		Call("CLgiftBox.OnGiftFinished");
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.GameOver_End, game.gameState);
		Assert.Equal(money + 100, Save.money);
		Assert.Equal(1, Save.numFreeGiftsCollected);
		Assert.True(Save.GetTimeToFreeGift() > 0);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheSlotMachineSpinsPaysOutAndClosesBackToTheEndScreen()
	{
		Game game = PassTutorial();
		TapToStart();
		HostStart.Wait(4f);
		for (int i = 0; i < 2; i++) // two prize boxes picked up on the way
		{
			// Box pickups are spawned from the prefab and triggered where they are, which gives
			// two spins at the end screen.
			GameObject box = UnityEngine.Object.Instantiate(game.prefab_pickup_box);
			Trigger(box.GetComponent<Pickup>());
		}
		HostStart.Wait(4f);
		CrashAtTheEdge();
		Call("GameUI_GameOverMission.nextButton");
		HostStart.Wait(1.5f);
		Assert.Equal(2, Save.spinsRemaining);
		Call("GameUI_GameOverEnd.OnFruityButtonPressed");
		HostStart.Wait(1f);
		Assert.Equal(Game.e_gameState.Fruity, game.gameState);

		int carriages = Save.currentTrain.extraCarriages;
		Call("GameUI_Fruity.OnSpinButtonPressed"); // the first spin wins a carriage
		HostStart.Wait(8f);
		Assert.Equal(carriages + 1, Save.currentTrain.extraCarriages);
		int money = Save.money;
		Call("GameUI_Fruity.OnSpinButtonPressed"); // the second wins coins, paid out over time
		// The coins are paid over time, so the check waits 10 s, and by then both spins are used.
		HostStart.Wait(10f);
		Assert.Equal(money + 100, Save.money);
		Assert.Equal(0, Save.spinsRemaining);

		Call("GameUI_Fruity.OnCloseButtonPressed");
		Call("GameUI_Fruity.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.GameOver_End, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// // rules the jobs rest on // //

	[Fact]
	public void ACrashInTheTutorialFailsItWithoutAContinueAndTheNextRunIsTheTutorialAgain()
	{
		Game game = StartGame();
		TapToStart();
		HostStart.Wait(8f);
		CrashAtTheEdge();
		Assert.Equal(Game.e_gameState.Playing, game.gameState); // no continue screen in the tutorial
		HostStart.Wait(3f);
		Assert.Contains(": Try again", HostStart.ScreenText());
		DismissDialog();
		HostStart.Wait(3f);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		// The fail is counted, no completion is recorded, and the next run is the tutorial again.
		Assert.Equal(1, Save.currentTutorialFails);
		Assert.Equal(0, Save.totalTutorialCompletions);
		Call("GameUI_StartScreen.OnButtonsAppear");
		TapToStart();
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		Assert.True(game.isTutorial);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ACellMarkedOutsideAGroundTileLeavesTheTileAsItWas()
	{
		StartGame();
		Ground ground = Find<Ground>();
		float z = ground.transform.position.z;
		// The grid is flattened to one string of row flags so it can be compared before and after.
		string grid = string.Join(",", Array.ConvertAll(ground.walkableCells, row => string.Join("", row.isWalkable)));
		ground.MakeGroundUnwalkableAt(-14f, z); // left of the first column, as a crossing or plough at the edge
		ground.MakeGroundUnwalkableAt(0f, z + 2 * ground.walkableCells.Length); // past the last row
		ground.MakeGroundWalkableAt(-14f, z);
		ground.MakeGroundWalkableAt(0f, z + 2 * ground.walkableCells.Length);
		// Marks outside the grid, in either direction, must leave every row as it was.
		Assert.Equal(grid, string.Join(",", Array.ConvertAll(ground.walkableCells, row => string.Join("", row.isWalkable))));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ASwipeBackTheWayTheTrackCameIsIgnoredAndAShortRunEndsWithoutAContinue()
	{
		Game game = PassTutorial();
		TapToStart();
		HostStart.Wait(8f);
		// Down points back the way the track came from Up, so the direction, the rotation 0 and x
		// 0 stay.
		HostStart.Swipe("down");
		HostStart.Wait(1.5f);
		Vector3 end; float rot;
		game.GetComponent<TrackList>().GetTrackEndPositionAndRotation(out end, out rot);
		Assert.Equal(Game.e_direction.Up, game.currentDirection);
		Assert.Equal(0f, rot);
		Assert.Equal(0f, end.x);

		int distance = game.distanceTravelledThisGame;
		CrashAtTheEdge();
		Assert.True(game.distanceTravelledThisGame < game.continueMinScore);
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		// Two games: the passed tutorial and this one. bestScore is this run's distance, which is
		// at least what it was before the crash.
		Assert.Equal(2, Save.totalGamesPlayed);
		Assert.Equal(game.distanceTravelledThisGame, Save.bestScore);
		Assert.True(Save.bestScore >= distance);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AfterFiveSkippedChancesTheEndScreenShowsAnAdAndItsThanksPayCoins()
	{
		Game game = ShortRunToGameOverEnd();
		// Five recorded skips make the next restart show an ad.
		for (int i = 0; i < 5; i++) Save.RecordAdSkipped();
		int money = Save.money;
		Call("GameUI_GameOverEnd.OnRestartButtonPressed");
		HostStart.Wait(3f);
		Assert.Contains("Thanks for watching! 50 coins", HostStart.ScreenText());
		DismissDialog();
		HostStart.Wait(3f);

		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		// The ad's thanks pay 50, the skip count goes back to 0 and time runs at normal speed
		// again.
		Assert.Equal(money + 50, Save.money);
		Assert.Equal(0, Save.numAdSkipsSinceLastAdShown);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ARunPastABestScoreAbove20PassesItsBanner()
	{
		// The save has the tutorial done and a best score of 25, so the run below must pass 25.
		Game game = StartPlayedOnce(save => { save.RecordTutorialCompletion(); save.RecordEndResult(25, 0, 0, 0); });
		TapToStart();
		for (int i = 0; i < 60 && game.distanceTravelledThisGame <= 25; i++) HostStart.Wait(0.5f);
		Assert.True(game.distanceTravelledThisGame > 25);
		Banner banner = Assert.Single(UnityEngine.Object.FindObjectsOfType<Banner>());
		Assert.Equal(50f, banner.transform.position.z); // at the best score, two units a point
		Assert.Equal(3, banner.GetComponentsInChildren<BannerLocator>().Length); // the banner, a 2 and a 5
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void BackOnTheContinueScreenSkipsItsCountdown()
	{
		Game game = RunToTheContinueScreen();
		int skips = Save.numAdSkipsSinceLastAdShown;
		HostStart.Wait(3f);
		for (int i = 0; i < 4; i++) HostStart.Key("Escape"); // each back cuts two seconds
		HostStart.Wait(1f);
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		// Skipping the countdown counts as one more skipped ad chance.
		Assert.Equal(skips + 1, Save.numAdSkipsSinceLastAdShown);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheEndScreenShowsTheShareButtonAndSharesTheCrashPicture()
	{
		Game game = PassTutorial();
		TapToStart();
		// The run must pass screenshotMinScore, so the end screen shows the share button and
		// flashes for a crash picture.
		for (int i = 0; i < 400 && game.distanceTravelledThisGame < game.screenshotMinScore; i++) HostStart.Wait(0.5f);
		CrashAtTheEdge();
		HostStart.Wait(13f); // no continue taken
		Call("GameUI_GameOverMission.nextButton");
		HostStart.Wait(2f);
		Assert.Equal(Game.e_gameState.GameOver_End, game.gameState);
		Assert.True(game.gameUI_gameOverEnd.shareButton.activeInHierarchy);
		Assert.True(game.gameUI_gameOverEnd.gameOverScreenShotFlashAnimator.GetBool("flash"));
		// Texture memory is read before the shot to show that the render texture used for it was
		// released.
		ulong memory = Texture.currentTextureMemory;
		Call("ScreenShotFlash.DoScreenShot"); // the flash clip's event takes the picture
		Assert.True(GameManager.GetInstance().GetComponent<ScreenShot>().haveScreenShot);
		Assert.Equal(memory, Texture.currentTextureMemory); // its render texture was released

		// Console output is captured to read the share log line, and it is put back in finally
		// even if the call throws.
		System.IO.TextWriter console = Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		Console.SetOut(log);
		try { Call("GameUI_GameOverEnd.OnShareButtonPressed"); }
		finally { Console.SetOut(console); }
		// 256 × 512 pixels at three bytes each is 393216 bytes.
		Assert.Contains("SPAndroidShare: share an image of " + 256 * 512 * 3 + " bytes", log.ToString());
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AGroupAheadBoardsAFullTrainDisappointsTheNextAndAStationPaysForThePassengersDroppedOff()
	{
		Game game = PassTutorial();
		TapToStart();
		// Enabled groups are sorted by z, so groups[0] is the nearest and is reached first.
		CharacterGroup[] groups = Array.FindAll(UnityEngine.Object.FindObjectsOfType<CharacterGroup>(), g => g.enabled);
		Array.Sort(groups, (a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
		Reach(groups[0]);
		// Reaching a group stops the train for pickup. Two seconds later the HUD shows the train
		// full at 2 of 2.
		Assert.Equal(Train.e_trainState.StoppingForPickup, game.train.trainState);
		HostStart.Wait(2f);
		Assert.Contains("/passengersUI/text: 2/2", HostStart.ScreenText());

		// The next group finds no room. It gets a sad bubble, and both of its passengers count as
		// disappointed.
		Reach(groups[1]);
		HostStart.Frames(1);
		Assert.Equal("bubble_sad(Clone)", groups[1].bubbleLocation.GetChild(0).name);
		Assert.Equal(2, game.passengersDisappointedThisGame);

		CharacterDropoff station = null;
		// The loop waits up to 60 s for a station to appear ahead.
		for (int i = 0; i < 120 && (station = Find<CharacterDropoff>()) == null; i++) HostStart.Wait(0.5f);
		int money = Save.money;
		Reach(station);
		HostStart.Wait(3f);
		Assert.Contains("/passengersUI/text: 0/2", HostStart.ScreenText());
		Assert.Equal(money + 2, Save.money); // a coin for each
		CrashAtTheEdge();
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);

		StartGame(); // the next session reads what the game over saved
		Assert.Equal(2, Save.totalPassengersDroppedOff);
		Assert.Equal(2, Save.totalPassengersDisappointed);
		Assert.Equal(2f, CLsaveData_tw.Instance.activeMissions[0]); // pick up 5 passengers
	}

	/// <summary>Runs up to a tutorial tip and past what it points at: its text shows in between.</summary>
	private static void TipShows(TutorialTrigger.TutorialNum num, string text)
	{
		TutorialTrigger tip = Tip(num);
		Reach(tip);
		HostStart.Wait(2f); // the text comes in slowly
		Assert.Contains(text, HostStart.ScreenText());
		DismissDialog();
		Reach(tip.highlightLocator.GetComponent<MonoBehaviour>());
	}

	[Fact]
	public void TheTutorialShowsItsCoinsPickupPassengersAndDropOffTipsBeforeItsEnd()
	{
		Game game = StartGame();
		TapToStart();
		int money = Save.money;
		TipShows(TutorialTrigger.TutorialNum.Coins, ": Collect coins");
		TipShows(TutorialTrigger.TutorialNum.Pickup, ": Stop to pick up");
		HostStart.Wait(2f);
		// The station is chosen among dropoffs by its parent's name.
		CharacterDropoff station = Array.Find(UnityEngine.Object.FindObjectsOfType<CharacterDropoff>(), d => d.transform.parent.name.StartsWith("ground_station"));
		Reach(station); // a station on the way makes room for a third passenger
		HostStart.Wait(3f);
		// An enabled group lying past the station.
		Reach(Array.Find(UnityEngine.Object.FindObjectsOfType<CharacterGroup>(), g => g.enabled && g.transform.position.z > station.transform.position.z));
		HostStart.Wait(3f);
		// Three passengers are collected in all before the pickup tip's text is checked.
		Assert.Equal(3, game.passengersCollectedThisGame);
		Assert.Contains(": Pick up passengers", HostStart.ScreenText());
		DismissDialog();
		TipShows(TutorialTrigger.TutorialNum.DropOff, ": Drop off at the station");
		Reach(Tip(TutorialTrigger.TutorialNum.End));
		HostStart.Wait(3f);
		Assert.Contains(": Tutorial complete", HostStart.ScreenText());
		Assert.Equal(money + 5, Save.money); // the coin, and one for each passenger dropped off
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void APassengersRulesReadInACommaDecimalLocaleBarItByTheirThresholds()
	{
		StartPlayedOnce(save => { save.RecordTutorialCompletion(); save.RecordEndResult(400, 0, 0, 0); });
		Assert.True(Save.totalGamesPlayed >= 2);
		TapToStart();
		HostStart.Wait(2f);
		CharacterTypes types = GameManager.GetInstance().characterTypes;
		CharacterGroup[] groups = Array.FindAll(UnityEngine.Object.FindObjectsOfType<CharacterGroup>(), g => g.enabled);
		Assert.NotEmpty(groups);
		// each rule holds for this player (best 400, 400 travelled, two games or more) and takes Char1 out
		foreach (string rule in new[] { "[2, 1000, 0]", "[4, 1000, 0]", "[7, 2, 0]" })
		{
			// The culture is de-DE, which writes decimals with a comma, only while the row is
			// parsed. It is restored in finally.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				types.characterTypes[1].DeserializeData(new JSONObject("{\"Editor Name\": \"Char1\", \"Name Key\": \"Character.Char1\", \"probability\": \"0.5\", \"enabled\": \"1\", \"quality\": \"0\", \"rules\": [" + rule + "]}"));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			// The probability string "0.5" must still read as 0.5 under the comma culture.
			Assert.Equal(0.5f, types.characterTypes[1].probability);
			foreach (CharacterGroup group in groups)
				for (int i = 0; i < 3; i++)
				{
					int id;
					// Every draw, three per group, must give id 0, so Char1 never comes out while
					// its rule applies.
					types.ChooseRandomCharacterPrefab(group, out id);
					Assert.Equal(0, id);
				}
		}
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AReplacedMissionIsNeverOneOfATypeAlreadyHeldThoughItsConditionIsMet()
	{
		StartPlayedOnce(save => save.missionWuxian = true); // unlimited missions, bought before
		// every mission asks for the train the player owns, as a data row's "condition": [1, 100] does
		foreach (MissionsData.Mission m in GameManager.GetInstance().missionData.missionTypes)
			m.condition = new MissionsData.Condition { condition = MissionsData.MissionsCondition.Train, target = Save.currentTrain.trainType.unlockID };
		Call("GameUI_StartScreen.OnMissionButtonPressed");
		// bar0 is the mission bar that is replaced five times over.
		MissionBar bar = Array.Find(UnityEngine.Object.FindObjectsOfType<MissionBar>(), b => b.name == "bar0");
		for (int i = 0; i < 5; i++)
		{
			int replaced = bar.mission.id;
			Call("GameUI_Missions.OnPressBottomButton"); // choose which to replace
			// Ticking bar0's toggle and raising ToggleChanged selects it. The second bottom press
			// then replaces it.
			bar.tog.isOn = true;
			Call("GameUI_Missions.ToggleChanged");
			Call("GameUI_Missions.OnPressBottomButton");
			Assert.False(CLsaveData_tw.Instance.activeMissions.ContainsKey(replaced));
			// After each replacement the three active missions must still have three distinct
			// types.
			Assert.Equal(3, MissionsManager.Instance._activeMission.Select(m => m.missionType).Distinct().Count());
		}
		Assert.Empty(EngineLoop.Exceptions);
	}
}
