using System;
using kout;
using UnityEngine;
using Xunit;

/// <summary>What the host delivers as the engine would: triggers with the other collider, the Nth of several
/// components, toggles; what it refuses: a payment answer. And the community's rewards and deep links.</summary>
public class HostTests : GameTest
{
	/// <summary>The index of the first line of `list Type` that contains the text.</summary>
	static int IndexOf(string type, string text)
	{
		return Array.FindIndex(HostStart.ListText(type).Split('\n'), line => line.Contains(text));
	}

	[Fact]
	public void InARunTheEngineMeetsACoinAPrizeBoxAndItsOwnCarriage()
	{
		Game game = PassTutorial();
		TapToStart();
		HostStart.Wait(4f);
		UnityEngine.Object.Instantiate(game.prefab_pickup_box); // a prize box ahead
		int money = Save.money, spins = Save.spinsRemaining;
		HostStart.Command("call Pickup#" + IndexOf("Pickup", "pickup_coin") + ".OnTriggerEnter TrainEngine");
		HostStart.Command("call Pickup#" + IndexOf("Pickup", "pickup_box") + ".OnTriggerEnter TrainEngine#0");
		HostStart.Frames(5);
		Assert.Equal(money + 1, Save.money);
		Assert.Contains("/UI/Game/gameUI/moneyUI/text: " + (money + 1), HostStart.ScreenText());
		Assert.Equal(spins + 1, Save.spinsRemaining);

		Assert.Equal(1, IndexOf("TrainCarriage", "train_carriage(Clone) layer TrainCarriage"));
		Assert.Equal(3, IndexOf("TrainCarriage", "train_carriage(Clone) - lookahead layer TrainLookahead"));
		HostStart.Command("call TrainCarriage#3.OnTriggerEnter TrainEngine#0"); // the lookahead copy: no crash
		Assert.True(game.GetComponent<Train>().HasLookaheadCollision());
		Assert.Equal(Game.e_gameState.Playing, game.gameState);
		HostStart.Command("call TrainCarriage#1.OnTriggerEnter TrainEngine#0"); // side on: a crash
		Assert.Equal(Train.e_trainState.Crashed, game.GetComponent<Train>().trainState);
		HostStart.Wait(3f);
		Assert.Equal(Game.e_gameState.GameOver_Missions, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void MissionsReplaceModeATappedToggleSelectsABarAndItsMissionIsReplaced()
	{
		Game game = StartPlayedOnce(save => save.missionWuxian = true); // unlimited missions, bought before
		Call("GameUI_StartScreen.OnMissionButtonPressed");
		Call("GameUI_Missions.OnPressBottomButton"); // three missions: choose which to replace
		int bar = IndexOf("MissionBar", "/UI/Missions/bar1");
		MissionBar missionBar = (MissionBar)HostStart.ComponentsOf("MissionBar")[bar];
		int replaced = missionBar.mission.id;

		HostStart.Command("call MissionBar#" + bar + ".tog");
		Assert.True(missionBar.tog.isOn);
		Call("GameUI_Missions.ToggleChanged"); // the toggle's On Value Changed
		Call("GameUI_Missions.OnPressBottomButton");
		Assert.False(CLsaveData_tw.Instance.activeMissions.ContainsKey(replaced));
		Assert.Equal(3, CLsaveData_tw.Instance.activeMissions.Count);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void APaymentAnswerThroughTheHostIsRefused()
	{
		StartPlayedOnce();
		Call("GameUI_StartScreen.OnMissionButtonPressed");
		Call("GameUI_Missions.OnPressBottomButton"); // unlimited missions: the second confirm
		Call("SencondComfirm.buyButton"); // Talkweb answers unpaid
		foreach (string answer in new[] { "TalkwebSdkCtrl.payCb 1", "CLpurchaseManager.ProcessPurchase_Unity", "CLpurchaseManager.OnPurchaseFailed_Unity" })
			Assert.StartsWith("refused:", Assert.Throws<InvalidOperationException>(() => HostStart.Command("call " + answer)).Message);
		Assert.False(Save.missionWuxian);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void CommunityRewardsAreGrantedAndSavedAndDeepLinksOpenTheirScreens()
	{
		Game game = StartGame();
		KTPlayReward reward = new KTPlayReward();
		foreach (int[] item in new[] { new[] { 0, 50 }, new[] { 1, 3 }, new[] { 2, 101 }, new[] { 3, 1 }, new[] { 4, 1 }, new[] { 4, 2 } })
			reward.items.Add(new KTPlayRewardsItem { typeId = item[0].ToString(), value = item[1] });
		KTPlay.TestDispatchRewards(reward);
		game = StartGame(); // what the batch granted was saved
		Assert.Equal(150, Save.money);
		Assert.Equal(1, Save.GetPassengerTimesDroppedOff(3));
		Assert.True(Save.TrainisOwend(101));
		Assert.True(Save.IsUnlocked(1));
		Assert.True(Save.missionWuxian); // what the missions screens read
		Assert.Equal(1, CLsaveData_tw.Instance.openDoorDouble);

		KTPlay.TestDeepLink("link_to_missions");
		Assert.Equal(Game.e_gameState.Missions, game.gameState);
		Call("GameUI_Missions.OnCloseButtonPressed");
		Call("GameUI_Missions.onDisappearAnimationCompleted");
		Assert.Equal(Game.e_gameState.Loading, game.gameState); // each linked screen closes to Loading
		HostStart.Wait(2f);
		KTPlay.TestDeepLink("link_to_coin");
		Assert.True(game.gameUI_store.gameObject.activeSelf);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
