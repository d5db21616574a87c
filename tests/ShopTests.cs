/*
 * Drives the game's trains, map, stores, gift packs, album, station opening and grounds screens as
 * a player would, and checks game state, money and save flags after each step. Each test starts
 * from a save, presses buttons through their handlers or On Click events, and advances frames or
 * seconds so animations and screens can settle. Helpers find buttons by reflection on a
 * component's fields and find panels among live objects. Restart starts again on the same save, so
 * a check after it shows that a change was stored. The payment tests try first without the test
 * pay switch, then set it so that the next purchase pays.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Trains, map, stores, gift packs, album and station opening, driven as a player would.</summary>
public class ShopTests : GameTest
{
	// ---- small helpers of this file ----

	/// <summary>A button that the scene or the code wires: its On Click, as a tap on it would run.</summary>
	static void Click(Component owner, string buttonField)
	{
		// Invoking onClick runs every listener wired to the button, so the test takes the same
		// path as a tap instead of calling one handler directly.
		ButtonOf(owner, buttonField).onClick.Invoke();
	}

	static Button ButtonOf(Component owner, string buttonField)
	{
		// The flags include NonPublic, so private button fields are found too; a misspelled field
		// name makes GetField return null and the GetValue call throw.
		return (Button)owner.GetType().GetField(buttonField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}

	/// <summary>The train screen's panel of a train (the screen lists panels as children of its UI).</summary>
	static TrainPanel PanelOf(int trainID)
	{
		// First throws when no panel has that trainID, which is why callers wait a few frames
		// after opening the train screen before looking.
		return UnityEngine.Object.FindObjectsOfType<TrainPanel>().First(p => p.trainType.trainID == trainID);
	}

	/// <summary>The player comes back later: the game starts again on the same save.</summary>
	Game Restart()
	{
		// Returns the new Game so a test can replace its reference to the one before the restart.
		return StartGame();
	}

	// ---- trains ----

	[Fact]
	public void TrainScreenVideoRefuelsAndRepairsTheCurrentTrain()
	{
		StartPlayedOnce();
		// Fuel is forced to zero so the video's effect shows as a jump from 0 to 100.
		Save.Debug_ForceSetFuelLevel(0);
		Save.Debug_ForceSetRepairLevel(10);
		Call("GameUI_StartScreen.OnTrainScreenButtonPressed");
		// Five frames let the train screen build its panels before PanelOf searches for them.
		HostStart.Frames(5);
		Assert.Equal(Game.e_gameState.TrainScreen, Game.GetInstance().gameState);
		Assert.Equal(0, Save.currentTrain.GetFuelPercentage());

		Click(PanelOf(0), "adButton");

		Assert.Equal(100, Save.currentTrain.GetFuelPercentage());
		Assert.Equal(100, Save.currentTrain.GetRepairPercentage());
		// Checking the screen text as well shows that the panel label was refreshed, not only the
		// save.
		Assert.Contains("Fuel 100%", HostStart.ScreenText());
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TrainScreenBuysAnUnlockedTrainWithCoinsThenSelectsTheOldOne()
	{
		StartPlayedOnce(save => {
			// Written and saved before the game reads the save, so train 1's panel offers a buy.
			CLsaveData_tw.Instance.unLockMaxGroundId = 1; // the area that offers train 1 is open
			CLsaveData_tw.Instance.SaveToPlayerPrefs();
			// With the start money the player has 100 + 300 = 400 coins, and 100 are left after
			// the purchase, so train 1 costs 300.
			save.AddMoney(300, true, false);
		});
		Call("GameUI_StartScreen.OnTrainScreenButtonPressed");
		HostStart.Frames(5);

		HostStart.Command("call TrainPanel#1.OnBuyButtonPressed"); // the second panel
		// Completing the disappear animation by hand returns to the start screen without waiting
		// for the animation.
		Call("GameUI_TrainScreen.OnDisappearAnimationCompleted");
		HostStart.Frames(2);

		Assert.Equal(Game.e_gameState.StartScreen, Game.GetInstance().gameState);
		Assert.Equal(100, Save.money);
		Assert.Equal(1, Save.currentTrain.trainType.trainID);
		Assert.Equal(2, Save.GetNumOwnedTrain());

		Call("GameUI_StartScreen.OnTrainScreenButtonPressed");
		HostStart.Frames(5);
		// Train 0 is already owned, so choosing it costs nothing and money stays at 100.
		PanelOf(0).OnUseButtonPressed();
		Call("GameUI_TrainScreen.OnDisappearAnimationCompleted");
		HostStart.Frames(2);

		Restart();
		// After the restart the save still holds train 0 as current, so the choice was stored.
		Assert.Equal(0, Save.currentTrain.trainType.trainID);
		Assert.Equal(100, Save.money);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TrainCoinsRefuelAndRepairPayTheirCostOrOpenTheCoinTab()
	{
		StartPlayedOnce();
		Save.Debug_ForceSetFuelLevel(0);
		Save.Debug_ForceSetRepairLevel(0);
		Call("GameUI_StartScreen.OnTrainScreenButtonPressed");
		HostStart.Frames(5);

		PanelOf(0).OnRefuelButtonPressed(); // 2000 / 40 -> 50 coins
		// The start money of 100, less the 50 charged for fuel.
		Assert.Equal(50, Save.money);
		Assert.Equal(100, Save.currentTrain.GetFuelPercentage());

		PanelOf(0).OnRepairButtonPressed(); // 3000 / 30 -> 100 coins: too few, the store opens
		// The failed repair charges nothing and leaves the repair level at 0; instead the game
		// moves to the Store state.
		Assert.Equal(50, Save.money);
		Assert.Equal(0, Save.currentTrain.GetRepairPercentage());
		Assert.Equal(Game.e_gameState.Store, Game.GetInstance().gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// ---- grounds and map ----

	/// <summary>The newest area's map missions done, as the save holds them, and the map opened on them.</summary>
	static void OpenTheMapWithItsMissionsDone()
	{
		// ToList copies the keys first, so the loop never enumerates the dictionary it writes to.
		foreach (int id in CLsaveData_tw.Instance.mapMissions.Keys.ToList()) CLsaveData_tw.Instance.mapMissions[id] = -100f;
		Call("GameUI_StartScreen.MapButtonOnclick");
		HostStart.Frames(5);
	}

	[Fact]
	public void MapExploresThreeAreasThenStartsOnTheNewGround()
	{
		Game game = StartPlayedOnce(save => save.AddMoney(500, true, false));
		for (int i = 0; i < 3; i++) // areas 1, 2 and 3 cost 100, 200 and 300
		{
			OpenTheMapWithItsMissionsDone();
			Assert.Equal(Game.e_gameState.Map, game.gameState);
			Call("GameUI_Map.ExploreButtonOnClick");
			// Three seconds let the explore animation finish before the map is closed.
			HostStart.Wait(3f);
			Call("GameUI_Map.CloseButtonOnClick");
		}
		Assert.Equal(3, CLsaveData_tw.Instance.unLockMaxGroundId);
		// The start money of 100 plus 500 gives 600, which areas 1, 2 and 3 use up as 100 + 200 +
		// 300.
		Assert.Equal(0, Save.money);

		Call("GameUI_StartScreen.MapButtonOnclick");
		Call("GameUI_Map.StartButtonOnClick");
		HostStart.Wait(3f);

		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		// The save counts map areas (curGroundId 3) and ground types (startGroundType 1)
		// separately.
		Assert.Equal(1, game.startGroundType);
		Assert.Equal(3, CLsaveData_tw.Instance.curGroundId);
		Assert.True(Save.IsUnlocked(1));

		Call("GameUI_StartScreen.MapButtonOnclick"); // a drag back to the first map, and a start there
		HostStart.Frames(5);
		HostStart.Swipe("up", 2f, 1f);
		HostStart.Wait(1f);
		Call("GameUI_Map.StartButtonOnClick");
		HostStart.Wait(3f);
		Assert.Equal(0, game.startGroundType);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void MapExploreWithTooFewCoinsOpensTheStoreAndUnlocksNothing()
	{
		// 100 − 50 leaves 50 coins, below the 100 that the first area costs.
		Game game = StartPlayedOnce(save => save.RemoveMoney(50));
		OpenTheMapWithItsMissionsDone();
		// This text shows that the map's mission list is on screen before the explore.
		Assert.Contains("Meet 1 passengers", HostStart.ScreenText());

		Call("GameUI_Map.ExploreButtonOnClick");

		Assert.Equal(Game.e_gameState.Store, game.gameState);
		Assert.Equal(0, CLsaveData_tw.Instance.unLockMaxGroundId);
		Assert.Equal(50, Save.money);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// ---- stores ----

	[Fact]
	public void StoreCoinPackIsUnpaidUntilTheBillingPays()
	{
		Game game = StartPlayedOnce();
		Call("GameUI_StartScreen.OnStoreButtonPressed");
		HostStart.Wait(1f);
		Assert.Equal(Game.e_gameState.Store, game.gameState);
		ShopItem pack = UnityEngine.Object.FindObjectsOfType<ShopItem>()
			.First(i => i.GetComponentsInChildren<Text>().Any(t => t.name == "coinNum" && t.text == "x2000"));

		// Without the test pay switch the billing leaves the purchase unpaid, and money stays at
		// 100.
		Click(pack, "buyButton_coin");
		HostStart.Frames(2);
		Assert.Equal(100, Save.money);

		Talkweb.TalkwebActivity.TestPayNext();
		Click(pack, "buyButton_coin");
		HostStart.Frames(2);
		// The paid pack adds its 2000 coins: 100 + 2000 = 2100.
		Assert.Equal(2100, Save.money);

		Call("GameUI_Store.OnStoreCloseButtonPressed");
		// Completing the disappear animation by hand returns to the start screen at once.
		Call("GameUI_Store.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void InAppPurchaseGrantsEachDataRowByItsItemType()
	{
		Game game = StartGame();
		CLpurchaseManager shop = game.purchaseManager;
		CLpurchaseManager.IAPinfo coins = shop.GetIAPInfoByProductID("coins_small");
		CLpurchaseManager.IAPinfo character = shop.GetIAPInfoByProductID("character_3");
		Assert.Equal(ItemsType.Coin, coins.items[0].ItemType);
		Assert.Equal(ItemsType.Character, character.items[0].ItemType);
		// Looking up by the character type of item 3 returns the same IAPinfo object as looking up
		// by product id.
		Assert.Same(character, shop.GetIapInfoByItem(game.gameObject.GetComponent<GameManager>().characterTypes.GetCharacterTypeByItemId(3), IapStyle.Character));

		shop.StartPurchase(coins.product);
		HostStart.Wait(1.5f);
		// The first purchase runs without the pay switch, so it fails and adds no coins.
		Assert.False(shop.DidLastPurchaseSucceed());
		Assert.Equal(100, Save.money);

		UnityEngine.Purchasing.UnityPurchasing.TestPayNext();
		shop.StartPurchase(coins.product);
		HostStart.Wait(1.5f);
		// The pay switch covers one purchase only, so it is set again before the character
		// purchase.
		UnityEngine.Purchasing.UnityPurchasing.TestPayNext();
		shop.StartPurchase(character.product);
		HostStart.Wait(1.5f);

		Assert.Equal(2100, Save.money);
		// The character grant shows up as passenger 3 having been dropped off once.
		Assert.Equal(1, Save.GetPassengerTimesDroppedOff(3));
		Assert.Empty(EngineLoop.Exceptions);
	}

	// ---- gift packs ----

	[Fact]
	public void GiftPackIsUnpaidUntilTalkwebPaysThenGrantsItsContents()
	{
		Game game = StartPlayedOnce();
		GameUI_GiftPackage gift = Find<GameUI_GiftPackage>();
		Click(gift, "giftButton_xs");
		Assert.Equal(Game.e_gameState.GiftPackage, game.gameState);

		Click(gift, "MessageBuyButton_android");
		Assert.Equal(100, Save.money);
		Assert.False(Save.xinshouGigt);
		// After an unpaid attempt the buy button stays interactable, so the player can try again.
		Assert.True(ButtonOf(gift, "MessageBuyButton_android").interactable);

		Talkweb.TalkwebActivity.TestPayNext();
		Click(gift, "MessageBuyButton_android");
		Assert.Equal(2100, Save.money);
		Assert.True(Save.xinshouGigt);
		// The pack also counts passenger 2 as met, and a paid purchase returns to the start
		// screen.
		Assert.Equal(1, Save.GetPassengerTimesDroppedOff(2));
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void RareTrainGoesThroughTheSecondConfirmAndOnlyAPaidConfirmAddsIt()
	{
		Game game = StartPlayedOnce(save => {
			// Area 3 is open, so train 2's panel offers a buy.
			CLsaveData_tw.Instance.unLockMaxGroundId = 3;
			CLsaveData_tw.Instance.SaveToPlayerPrefs();
		});
		Call("GameUI_StartScreen.OnTrainScreenButtonPressed");
		HostStart.Frames(5);
		// The buy opens the second confirm instead of charging coins.
		PanelOf(2).OnBuyButtonPressed();
		SencondComfirm confirm = game.sencondComfirm;
		Assert.True(confirm.IsActive());

		Click(confirm, "buyButton");
		Assert.False(Save.fengwujiutian);
		// The unpaid confirm adds no train, so only the starting train is owned.
		Assert.Equal(1, Save.GetNumOwnedTrain());

		Talkweb.TalkwebActivity.TestPayNext();
		Click(confirm, "buyButton");
		Assert.True(Save.fengwujiutian);
		Assert.True(Save.TrainisOwend(102));
		Assert.Empty(EngineLoop.Exceptions);
	}

	// ---- album ----

	[Fact]
	public void AlbumOpensShowsAGroundTabAndClosesToTheStartScreen()
	{
		// One dropped-off passenger gives the album a character to show on the first ground.
		Game game = StartPlayedOnce(save => save.IncrementPassengerTimesDroppedOff(0));
		Call("GameUI_StartScreen.OnAlbumButtonPressed");
		HostStart.Frames(5);
		Assert.Equal(Game.e_gameState.Album, game.gameState);

		UnityEngine.Object.FindObjectsOfType<GroundTypeInAlbum>().First(t => t.groundType.unlockID == 0).SelectGround(true);
		// Thirty frames let the album's change of ground settle before its texts are read.
		HostStart.Frames(30);
		Assert.Contains("Meadow", game.gameUI_album.albumSubtitleText.text);
		Assert.Equal("Farmer", game.gameUI_album.albumCharacterNameText.text);
		// Showing a character in the album marks it as seen in the save.
		Assert.True(Save.HaveSeenCharacterInAlbum(0));

		Call("GameUI_Album.OnAlbumCloseButtonPressed");
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AlbumDragsToTheNextCharactersAChosenPairAndTheColliderChangesTab()
	{
		Game game = StartPlayedOnce(save => { save.IncrementPassengerTimesDroppedOff(0); save.IncrementPassengerTimesDroppedOff(1); });
		Call("GameUI_StartScreen.OnAlbumButtonPressed");
		HostStart.Frames(5);
		GroundTypeInAlbum[] tabs = UnityEngine.Object.FindObjectsOfType<GroundTypeInAlbum>();
		Collider2D marker = Find<Collider2D>(); // the object named "Collider" that a tab scrolls over
		// Trigger sends the message straight to the tab, so the tab becomes current without
		// physics.
		Trigger(tabs[0], marker, "OnTriggerEnter2D");
		HostStart.Frames(30);
		Assert.Equal("Farmer", game.gameUI_album.albumCharacterNameText.text);

		HostStart.Swipe("left"); // a flick, which carries on past Cook
		HostStart.Wait(1f);
		Assert.Equal("Doctor", game.gameUI_album.albumCharacterNameText.text);
		HostStart.Swipe("right", 0.5f, 1f); // a slow drag lands on the next one
		HostStart.Wait(1f);
		Assert.Equal("Cook", game.gameUI_album.albumCharacterNameText.text);
		Call("GameUI_Album.selectButton");
		// Cook is character 1, the second passenger dropped off, so the chosen id is 1.
		Assert.Equal(1, Save.trySelectCharaterId);

		Trigger(tabs[0], marker, "OnTriggerExit2D");
		// The old tab leaves the marker before the new one enters, the order a scroll produces.
		Trigger(tabs[1], marker, "OnTriggerEnter2D");
		HostStart.Frames(30);
		Assert.Contains("Desert", game.gameUI_album.albumSubtitleText.text);
		Assert.Equal("King", game.gameUI_album.albumCharacterNameText.text);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// ---- station opening ----

	[Fact]
	public void StationOpensPaysItsRewardsAndTheTweenChainClosesIt()
	{
		Game game = StartPlayedOnce(save => { save.IncrementPassengerTimesDroppedOff(0); save.IncrementPassengerTimesDroppedOff(1); });
		Call("GameUI_StartScreen.kaiMenYingye");
		HostStart.Frames(10);
		Assert.Equal(Game.e_gameState.StartOpen, game.gameState);
		Assert.Contains("+180", HostStart.ScreenText()); // map 100, 2 carriages 20, 2 passengers 10, a train 50

		Call("GameUI_StartOpen.StartOpenButton");
		// The reward is paid when the open button is pressed: 100 + 180 = 280.
		Assert.Equal(280, Save.money);
		HostStart.Wait(15f); // the station leaves, the train arrives, the passengers drop their coins
		Assert.Contains("You earned 180 coins", HostStart.ScreenText());

		// Closing the earnings dialog starts the way back to the start screen.
		Call("CLdialog.OnButton1Pressed");
		HostStart.Wait(10f); // the station moves on and the train drives off: CloseButton
		Call("GameUI_StartOpen.backAnimComplete");
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		// openCount goes to 1, which starts the station's cooldown.
		Assert.Equal(1, Save.openCount);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void StationStaysShutWithoutPassengersAndDuringItsCooldown()
	{
		Game game = StartPlayedOnce();
		Call("GameUI_StartScreen.kaiMenYingye");
		// With no passengers met, the station does not open and the state stays on the start
		// screen.
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		// the door screen never showed, so its open button has no save to pay from (GameUI_StartOpen.cs:397)
		Exception e = Record.Exception(() => Call("GameUI_StartOpen.StartOpenButton"));
		// Call passes on the handler's exception wrapped, so the test checks InnerException.
		Assert.IsType<NullReferenceException>(e.InnerException);

		// opened a minute ago: the first cooldown lasts ten minutes
		Save.IncrementPassengerTimesDroppedOff(0);
		Save.openCount = 1;
		// preOpenTime is held in Unix seconds; subtracting 60 places the last opening one minute
		// ago.
		Save.preOpenTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
		// Saved before the restart, so the new game loads the cooldown.
		Save.Save();
		game = Restart();
		Call("GameUI_StartScreen.kaiMenYingye");
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Equal(100, Save.money);
	}

	[Fact]
	public void EachStationPassengerIsThrownWithItsCoinWhenItsOwnMoveEnds()
	{
		Game game = StartPlayedOnce(save => { for (int id = 0; id < 4; id++) save.IncrementPassengerTimesDroppedOff(id); });
		Call("GameUI_StartScreen.kaiMenYingye");
		HostStart.Frames(10);
		Call("GameUI_StartOpen.StartOpenButton");
		StationObjCtrl station = Find<StationObjCtrl>();
		// ToArray copies the list, because the station empties passangersObj as passengers are
		// thrown.
		GameObject[] passengers = station.passangersObj.ToArray();
		Assert.Equal(4, passengers.Length);
		// 900 frames is an upper bound on the wait; the loop ends early once the list is empty.
		for (int i = 0; i < 900 && station.passangersObj.Count > 0; i++)
		{
			HostStart.Frames(1);
			foreach (GameObject p in passengers) // a passenger still moving is not thrown yet
				Assert.False(p.GetComponent<Rigidbody>() != null && p.GetComponent<iTween>() != null, p.name + " thrown while still moving");
		}
		Assert.Empty(station.passangersObj);
		// All four passengers end with a Rigidbody, that is, each was thrown.
		Assert.Equal(4, passengers.Count(p => p.GetComponent<Rigidbody>() != null));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void StationShutsOnceItsWaitingPassengersAreSeenInTheAlbum()
	{
		Game game = StartPlayedOnce(save => save.IncrementPassengerTimesDroppedOff(0)); // never opened: no cooldown
		// canOpen is true while the waiting passenger has not yet been seen in the album.
		Assert.True(game.canOpen);
		Call("GameUI_StartScreen.OnAlbumButtonPressed");
		HostStart.Frames(5);
		UnityEngine.Object.FindObjectsOfType<GroundTypeInAlbum>().First(t => t.groundType.unlockID == 0).SelectGround(true);
		HostStart.Frames(30);
		Assert.True(Save.HaveSeenCharacterInAlbum(0));
		Call("GameUI_Album.OnAlbumCloseButtonPressed");
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);

		// Seeing passenger 0 in the album leaves no waiting passenger, so canOpen turns false.
		Assert.False(game.canOpen);
		Call("GameUI_StartScreen.kaiMenYingye");
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// ---- grounds screen ----

	/// <summary>The grounds screen's panel of a ground (its first and last panels are the tutorial and coming-soon ones).</summary>
	static GroundTypePanel GroundPanel(string name)
	{
		// Single throws if no panel, or more than one, has that name.
		return UnityEngine.Object.FindObjectsOfType<GroundTypePanel>().Single(p => p.groundTypeText.text == name);
	}

	[Fact]
	public void GroundsScreenBuysTheLockedGroundAndTheNextLevelLoadsOnIt()
	{
		// 100 + 500 = 600 coins; completing the tutorial keeps the next level from being the
		// tutorial.
		Game game = StartPlayedOnce(save => { save.AddMoney(500, true, false); save.RecordTutorialCompletion(); });
		Call("GameUI_StartScreen.OnGroundTypesButtonPressed");
		HostStart.Frames(5);
		Assert.Equal(Game.e_gameState.GroundTypesScreen, game.gameState);
		// The listing line gives the panel's index, its path, its button text and its ground name,
		// so index 2 is the Desert panel.
		Assert.Contains("GroundTypePanel#2 /UI/GroundTypes/groundTypesScreenUI/groundTypesContainer/ground_type_panel(Clone): Buy $500 | Desert\n",
			HostStart.ListText("GroundTypePanel"));

		HostStart.Command("call GroundTypePanel#2.OnSelectOrBuyButtonPressed");
		Call("GameUI_GroundTypesScreen.onDisappearAnimationCompleted");
		// Choosing another ground goes through Loading; two seconds let the level load.
		Assert.Equal(Game.e_gameState.Loading, game.gameState);
		HostStart.Wait(2f);

		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Equal(1, game.startGroundType);
		Assert.False(game.isTutorial);
		AudioSource before = game.ambienceManagers[0].GetComponent<AudioSource>(), now = game.ambienceManagers[1].GetComponent<AudioSource>();
		Assert.Null(before.clip); // the first ground's ambience faded out and stopped, the new one faded in to full
		Assert.False(before.isPlaying);
		Assert.Equal(1f, now.volume);
		// Desert's 500 coins are paid out of 600, which leaves 100.
		Assert.Equal(100, Save.money);
		Assert.True(Save.IsUnlocked(1));
		Assert.Empty(EngineLoop.Exceptions);
		Assert.Equal(1, Restart().startGroundType); // the unlock was saved: the next start is on it too
	}

	[Fact]
	public void GroundsScreenPoorBuyOpensTheStoreAndOnlyAChangedChoiceReloads()
	{
		Game game = StartPlayedOnce();
		Call("GameUI_StartScreen.OnGroundTypesButtonPressed");
		HostStart.Frames(5);

		GroundPanel("Desert").OnSelectOrBuyButtonPressed(); // 500 coins, the player has 100
		Assert.Equal(Game.e_gameState.Store, game.gameState);
		Assert.False(Save.IsUnlocked(1));
		Assert.Equal(100, Save.money);
		// Closing the store opened from the grounds screen returns to that screen, not to the
		// start screen.
		Call("GameUI_Store.OnStoreCloseButtonPressed");
		Call("GameUI_Store.onDisappearAnimationCompleted");
		HostStart.Frames(2);
		Assert.Equal(Game.e_gameState.GroundTypesScreen, game.gameState);

		Assert.True(game.isTutorial); // the tutorial is not done yet: the loaded level is the tutorial
		GroundPanel("Tutorial").OnSelectOrBuyButtonPressed(); // the level already loaded: no reload
		Call("GameUI_GroundTypesScreen.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);

		Call("GameUI_StartScreen.OnGroundTypesButtonPressed");
		HostStart.Frames(5);
		GroundPanel("Meadow").OnSelectOrBuyButtonPressed(); // the same ground without the tutorial: reload
		Call("GameUI_GroundTypesScreen.onDisappearAnimationCompleted");
		// Choosing Meadow while the tutorial level is loaded reloads the level through Loading.
		Assert.Equal(Game.e_gameState.Loading, game.gameState);
		HostStart.Wait(2f);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Equal(0, game.startGroundType);
		Assert.False(game.isTutorial);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ClosingTheMapDuringItsExploreAnimationThrowsNothing()
	{
		Game game = StartPlayedOnce(save => {
			CLsaveData_tw.Instance.unLockMaxGroundId = 2; // the next area opens a new map
			MissionsManager.Instance.ClearProgressAndGetMapMissions(); // its missions, as an explore sets them
			CLsaveData_tw.Instance.SaveToPlayerPrefs();
			// 100 + 600 coins, enough for both explores in the loop.
			save.AddMoney(600, true, false);
		});
		foreach (float wait in new[] { 0.3f, 1f }) // before the clouds' lock spins; as a lock's spin ends
		{
			OpenTheMapWithItsMissionsDone();
			Call("GameUI_Map.ExploreButtonOnClick");
			// Each wait stops the explore animation partway, and the map is closed then.
			HostStart.Wait(wait);
			Call("GameUI_Map.CloseButtonOnClick");
			HostStart.Wait(2f);
			Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		}
		// Both explores count although each was closed early: areas 3 and 4 are unlocked on top of
		// 2.
		Assert.Equal(4, CLsaveData_tw.Instance.unLockMaxGroundId);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void MapGivesItsStartBackAfterAnExploreWithNoNewPassengersAndAfterClosingDuringOne()
	{
		Game game = StartPlayedOnce(save => {
			CLsaveData_tw.Instance.unLockMaxGroundId = 1; // the next area, 2, brings neither a train nor passengers
			MissionsManager.Instance.ClearProgressAndGetMapMissions();
			CLsaveData_tw.Instance.SaveToPlayerPrefs();
			save.AddMoney(500, true, false);
		});
		OpenTheMapWithItsMissionsDone();
		Call("GameUI_Map.ExploreButtonOnClick");
		HostStart.Wait(3f);
		// The explore unlocks area 2.
		Assert.Equal(2, CLsaveData_tw.Instance.unLockMaxGroundId);
		Assert.False(game.gameUI_dialogManager.IsDialogVisible()); // no "New passengers!"
		// The start button is back after an explore that brought no new passengers.
		Assert.True(game.gameUI_map.startButton.activeInHierarchy);

		Call("GameUI_Map.CloseButtonOnClick");
		OpenTheMapWithItsMissionsDone();
		Call("GameUI_Map.ExploreButtonOnClick"); // area 3, closed before its clouds open
		HostStart.Wait(0.3f);
		Call("GameUI_Map.CloseButtonOnClick");
		HostStart.Wait(2f);
		OpenTheMapWithItsMissionsDone();
		HostStart.Wait(1f);
		Assert.Equal(3, CLsaveData_tw.Instance.unLockMaxGroundId);
		// Reopened after a close during the explore, the map shows its start button again.
		Assert.True(game.gameUI_map.startButton.activeInHierarchy);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ADebugMenuSaleShowsItsTimeOnTheStartScreenAndOutlivesTheNextStart()
	{
		Game game = StartPlayedOnce();
		Call("GameUI_DebugMenu.OnStartSaleButtonPressed");
		HostStart.Frames(2);
		Assert.True(game.gameUI_startScreen.saleButtonAnimator.GetBool("onscreen"));
		// The sale timer reads as minutes 01 or 02 followed by two-digit seconds.
		Assert.Matches("^0[12]分\\d\\d秒$", game.gameUI_startScreen.saleButtonText.text);

		game = Restart();
		// One sale is recorded in the save, and the sale button is on screen again after the
		// restart.
		Assert.Equal(1, Save.GetNumSales());
		Assert.True(game.gameUI_startScreen.saleButtonAnimator.GetBool("onscreen"));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void GroundsScreenChoosingAnOwnedEarlierGroundLoadsItAndTheNextStartIsOnIt()
	{
		// Unlocking and recording Desert makes it owned, and the game starts on it (ground type
		// 1).
		Game game = StartPlayedOnce(save => { save.RecordTutorialCompletion(); save.Unlock(1); save.RecordGroundUnlocked(1); }); // Desert bought
		Assert.Equal(1, game.startGroundType);
		Call("GameUI_StartScreen.OnGroundTypesButtonPressed");
		HostStart.Frames(5);

		// Meadow is already owned, so choosing it charges nothing and only loads it.
		GroundPanel("Meadow").OnSelectOrBuyButtonPressed();
		Call("GameUI_GroundTypesScreen.onDisappearAnimationCompleted");
		HostStart.Wait(2f);

		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Equal(0, game.startGroundType);
		Assert.Empty(EngineLoop.Exceptions);
		Assert.Equal(0, Restart().startGroundType);
	}

	[Fact]
	public void MapShowsItsMissionsProgressAndExploresOnlyOnceTheyAreDone()
	{
		StartPlayedOnce(save => save.AddMoney(500, true, false));
		Call("GameUI_StartScreen.MapButtonOnclick");
		HostStart.Frames(5);
		// The mission count reads 0 of 1 before any passenger is met.
		Assert.Contains("Meet 1 passengers(0/1)", HostStart.ScreenText());
		Call("GameUI_Map.ExploreButtonOnClick");
		Assert.Equal(0, CLsaveData_tw.Instance.unLockMaxGroundId);
		// The explore is refused while the missions are not done: nothing unlocks and 600 coins
		// stay.
		Assert.Equal(600, Save.money);

		Save.IncrementPassengerTimesDroppedOff(0); // a passenger met
		// Adding a carriage upgrades the train; with the passenger met, the map's missions are
		// done.
		Save.AddCarriage(Save.currentTrain); // a train upgraded
		Call("GameUI_Map.CloseButtonOnClick");
		Call("GameUI_StartScreen.MapButtonOnclick");
		HostStart.Frames(5);
		Assert.Contains("Meet 1 passengers(1/1)", HostStart.ScreenText());
		Call("GameUI_Map.ExploreButtonOnClick");
		Assert.Equal(1, CLsaveData_tw.Instance.unLockMaxGroundId);
		// The first area's 100 coins are paid out of 600, which leaves 500.
		Assert.Equal(500, Save.money);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
