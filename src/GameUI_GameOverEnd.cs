/*
 * Runs the end-of-game results screen: Show prepares it, and _Update, called with each frame's
 * delta time, reveals panels at fixed points in the game state's age, then later retracts them in
 * a staggered exit. Show builds a queue of suggested next screens in goList through
 * generateGoList, labels the two go buttons from its first two entries, and lays out the timeline
 * t0 to t9 that _Update reads. populateProgress fills a progress track whose train _Update slides
 * between t2a and t2b. Per-game flags stop the screenshot, progress and popup from repeating until
 * OnNewGame clears them. The exit ends either in SwitchToNextState or in a compulsory ad whose
 * callbacks switch state once it finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using StuckPixel;
using SmartLocalization;

public class GameUI_GameOverEnd : MonoBehaviour {
	const int minTimeBetweenCompulsoryAds = 900; // At least 15 minutes between ads.
	const int minAdSkipsBetweenCompulsoryAds = 5; // Player must have at least 5 skips before an ad can be re-shown.
	/// <summary>
	/// Coins added in OnCompulsoryAdRewardAccepted; the same number is formatted into the thanks
	/// dialog, so the two always agree.
	/// </summary>
	const int coinRewardForCompulsoryAd = 50;

	public GameObject						gameOverEndUI;
	public Animator							gameOverGo1;
	public Animator							gameOverGo2;
	public Text								gameOverGo1Text;
	public Text								gameOverGo2Text;

	public Animator							gameOverProgressAnimator;
	public GameObject						gameOverProgressTrainContainer;
	public Image							gameOverProgressImage;
	public Text								gameOverProgressNextUnlockTitleText;
	public Text								gameOverProgressUnlockPassengersText;
	public Animator							gameOverTimedFreeGiftAnimator;
	public Text								gameOverTimedFreeGiftCountdownText;
	public Text								gameOverTimedFreeGiftText;
	public GameObject						gameOverTimedFreeGiftButton;
	public Animator							gameOverFruityAnimator;
	public Animator							gameOverRestartAnimator;
	public Animator							gameOverBottomButtonsAnimator;
	public Animator							gameOverScreenShotFlashAnimator;
	public Animator							gameOverScreenShotAnimator;
	public GameObject						albumNumberOverlay;
	public Text								albumNumberOverlayText;
    public GameObject                       shareButton;
    public GameObject                       leaderboardButton;
	public GameObject						achievementsButton;


	public Diffusion diffusion;
	public Button							replayButton;
	
	[Header ("Prefabs - Game Over (End)")]
	public GameObject						prefab_game_over_train;
	public GameObject						prefab_game_over_track;

	[Header ("Audio")]
	public AudioClip						progressPassengerSound;
	public AudioClip						progressUnlockSound;
	public AudioClip						appearSound;
	public AudioClip						disappearSound;
	public AudioClip						screenshotAppearSound;
	public AudioClip						screenshotDisappearSound;
	public AudioClip						compulsoryAdRewardSound;

	/// <summary>
	/// Per-game flags. Show and the popup chain set them, and only OnNewGame clears them, so a
	/// second Show in the same game runs a shorter timeline with no screenshot.
	/// </summary>
	private bool							gameOverHaveSeenProgress					= false;
	private bool							gameOverShouldShowScreenshot				= false;
	private bool							gameOverHaveSeenScreenshot					= false;
	private bool							gameOverHaveSeenPopup						= false;

	/// <summary>
	/// Written by populateProgress and read each frame by _Update. The objective and the train
	/// object are assigned in the same call, so a non-null objective means there is a train to
	/// move.
	/// </summary>
	private bool							gameOverProgressIsPopulated					= false;
	private CLlongTermObjectives.LongTermObjective
	                                        gameOverProgressLongTermObjective			= null;
	private GameObject						gameOverProgressTrain						= null;
	private float							gameOverProgressTrainStartX					= 0f;
	private float							gameOverProgressTrainEndX					= 0f;
	private int								gameOverProgressStartPassengers				= 0;
	private int								gameOverProgressEndPassengers				= 0;
	private int								gameOverProgressLastPassengers				= 0;
	private float							gameOverProgressTrainTime					= 0f;
    string share_filePath;

	private int passangersCount;
	/// <summary>
	/// Suggested destinations in display order, where slot 0 and slot 1 feed the two go buttons.
	/// generateGoList keeps each type at most once and always ends the list with missionRewardCost
	/// and upkeepTrain, so there are at least two entries after it runs.
	/// </summary>
	List<GameOverGoData.GoType> goList=new List<GameOverGoData.GoType>(1);
	/// <summary>
	/// Reveal times in seconds of game-state age, computed in Show and compared in _Update. t2a and
	/// t2b bound the progress train animation, and t7 equals t8 whenever no screenshot will be
	/// shown.
	/// </summary>
	float t0, t1, t2, t2a, t2b, t3, t4, t5, t6, t7, t8, t9;
    /// <summary>
    /// Records the current dropped-off passenger total so generateGoList can tell when a later game
    /// raised it, then starts hidden. Each call adds another replay listener.
    /// </summary>
    public void _Start () {
		shareButton.SetActive(GameManager.GetInstance().enableScreenShotSharing);
		passangersCount = CLsaveData.GetInstance().GetNumDroppedOffPassengers();

		Hide();

		replayButton.onClick.AddListener(() =>
		{
			ReplayManager.DisplayRecordingContent();
		});
	}
	/// <summary>
	/// Turns the first two queued types into localized button labels through each type's bodyName
	/// key. It reads goList[1], so it must run after generateGoList, which guarantees two entries.
	/// </summary>
	void showGoList(){
		gameOverGo1Text.text=LanguageManager.Instance.GetTextValue(
			GameManager.GetInstance().gameOverGoData
								.gameOverGoDatasDir[goList[0]].bodyName);
		gameOverGo2Text.text=LanguageManager.Instance.GetTextValue(
			GameManager.GetInstance().gameOverGoData
								.gameOverGoDatasDir[goList[1]].bodyName);

	}
	/// <summary>
	/// Recomputes which suggestions apply. Each condition inserts its type at the front if it holds
	/// and is absent, or removes it if it fails; a type already present keeps its place. On an
	/// empty list the checks therefore stack in reverse order: with both train conditions true,
	/// trainUpLevel ends in slot 0 and newTrainCanBuy in slot 1, ahead of the appended
	/// missionRewardCost and upkeepTrain.
	/// </summary>
	void generateGoList(){
		var tw=CLsaveData_tw.Instance;
		CLsaveData save=CLsaveData.GetInstance();
		MapUnlockData.MapUnlock mapunlock=GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[tw.unLockMaxGroundId];
		// The map at the highest unlocked ground id counts as explored only if every one of its
		// missions has an entry in mapMissions equal to -100. A missing entry or any other value
		// clears the flag, and a map with no missions leaves it true.
		bool isExplorMap=true;
		for(int i=0;i<mapunlock.GetMapMissionCount();i++){
			int mapMissId=mapunlock.GetMapMissionIdByIndex(i);
			if(!CLsaveData_tw.Instance.mapMissions.ContainsKey(mapMissId)){
				isExplorMap=false;
				continue;
			}
			int progress=(int)CLsaveData_tw.Instance.mapMissions[mapMissId];
			if(progress!=-100){isExplorMap=false;}//ここではgoboxの生成判定
		}
		if(isExplorMap){
			if(!goList.Contains(GameOverGoData.GoType.newMapExplor)){
				goList.Insert(0, GameOverGoData.GoType.newMapExplor);
			}
		}else if(goList.Contains(GameOverGoData.GoType.newMapExplor)){
			goList.Remove(GameOverGoData.GoType.newMapExplor);
		}
		// A total that has risen since the recorded value adds newPassangers and raises the
		// recorded value. The entry therefore disappears on the next call unless still more
		// passengers were dropped off.
		if(passangersCount<CLsaveData.GetInstance().GetNumDroppedOffPassengers()){
			passangersCount=CLsaveData.GetInstance().GetNumDroppedOffPassengers();
			if(!goList.Contains(GameOverGoData.GoType.newPassangers)){
				goList.Insert(0, GameOverGoData.GoType.newPassangers);

			}
		}else if(goList.Contains(GameOverGoData.GoType.newPassangers)){
			goList.Remove(GameOverGoData.GoType.newPassangers);
		}
		// Exactly three active missions suggests changing one, and none at all suggests taking new
		// ones. One or two active missions add neither entry.
		if(MissionsManager.Instance._activeMission.Count==3){
			if(!goList.Contains(GameOverGoData.GoType.changeMission)){
				goList.Insert(0,GameOverGoData.GoType.changeMission);
			}
		}else if(goList.Contains(GameOverGoData.GoType.changeMission)){
			goList.Remove(GameOverGoData.GoType.changeMission);
		}
		if(MissionsManager.Instance._activeMission.Count==0){
			if(!goList.Contains(GameOverGoData.GoType.againNewMisson)){
				goList.Insert(0,GameOverGoData.GoType.againNewMisson);

			}
		}else if(goList.Contains(GameOverGoData.GoType.againNewMisson)){
			goList.Remove(GameOverGoData.GoType.againNewMisson);
		}
		
		// Uses integer division. unLockMaxGroundId 2 gives 0+1 = 1 and adds nothing, while 3 gives
		// 1+1 = 2 and adds chooseStartMap, so the entry appears from ground id 3 upward.
		if((tw.unLockMaxGroundId/3+1)>1){
			if(!goList.Contains(GameOverGoData.GoType.chooseStartMap)){
				goList.Insert(0,GameOverGoData.GoType.chooseStartMap);
			}
		}else if(goList.Contains(GameOverGoData.GoType.chooseStartMap)){
			goList.Remove(GameOverGoData.GoType.chooseStartMap);
		}

		//trainTypesに応じて、trainUpLevelCanUp/Condition追加する。
		bool trainUpLevelCanUp=false;
		// Stops at the first owned train that is below its carriage cap and whose next carriage,
		// priced at extraCarriageCost[extraCarriages], the player can pay for. Trains already at
		// the cap are skipped with a log line.
		foreach(CLsaveData.OwnedTrain odt in save.ownedTrains){
			int id=odt.trainType.unlockID;
			var trainType = GameManager.GetInstance().trainTypes.trainTypesDic[id];
			if(odt.extraCarriages+trainType.startCarriages==trainType.maxCarriages){
				// Train is already maximum level
				MonoBehaviour.print("满级了，不能升级");
			}else if(save.money>=trainType.extraCarriageCost[odt.extraCarriages]){
				// Player can afford to get the train to the next level
				MonoBehaviour.print("金币满足条件，有可以升级的");
				trainUpLevelCanUp=true;
				break;
			}
		}

		bool newTrainCanBuy=false;

		// True when any train type reports itself unlocked but is not owned. The player's money is
		// not checked here.
		foreach(TrainTypes.TrainType t in GameManager.GetInstance().trainTypes.trainTypes){
			if(t.UnlockState()){//確実に解放されている汽車だけ
				if(!save.TrainisOwend(t.unlockID)){
					newTrainCanBuy=true;
					break;
				}
			}
		}
		//新しい
		if(newTrainCanBuy){
			if(!goList.Contains(GameOverGoData.GoType.newTrainCanBuy)){
				goList.Insert(0,GameOverGoData.GoType.newTrainCanBuy);
			}
		}else if(goList.Contains(GameOverGoData.GoType.newTrainCanBuy)){
			goList.Remove(GameOverGoData.GoType.newTrainCanBuy);
		}

		if(trainUpLevelCanUp){
			if(!goList.Contains(GameOverGoData.GoType.trainUpLevel)){
				goList.Insert(0,GameOverGoData.GoType.trainUpLevel);				
			}
		}else if(goList.Contains(GameOverGoData.GoType.trainUpLevel)){
			goList.Remove(GameOverGoData.GoType.trainUpLevel);
		}

		// These two are appended at the end when absent, so whatever conditions hold, they follow
		// them and both buttons have something to show.
		if(!goList.Contains(GameOverGoData.GoType.missionRewardCost)){
			goList.Insert(goList.Count,GameOverGoData.GoType.missionRewardCost);
		}
		if(!goList.Contains(GameOverGoData.GoType.upkeepTrain)){
			goList.Insert(goList.Count,GameOverGoData.GoType.upkeepTrain);
		}
	}
	/// <summary>
	/// Maps a suggestion to the screen it opens, hiding this panel first. Each target screen is
	/// told to close into Loading, so leaving it starts a new run instead of returning here. The
	/// state is set directly with SetGameState, not through this screen's exit branch. Types with
	/// no case do nothing.
	/// </summary>
	void _go(GameOverGoData.GoType t){
		Game.e_gameState nextGameState = Game.e_gameState.Loading;//when press go button, before is change
		switch(t){
			case GameOverGoData.GoType.newPassangers:
				Hide();
				Game.GetInstance().PlayDefaultButtonSound();
				Game.GetInstance().gameUI_album.SetCloseGameState(nextGameState);					
				Game.GetInstance().SetGameState(Game.e_gameState.Album);
				break;
			case GameOverGoData.GoType.stationOpen:
				Hide();
				Game.GetInstance().PlayDefaultButtonSound();
				Game.GetInstance().gameUI_startOpen.SetCloseGameState(nextGameState);					
				Game.GetInstance().SetGameState(Game.e_gameState.StartOpen);	
				break;
			case GameOverGoData.GoType.missionRewardCost:
			case GameOverGoData.GoType.changeMission:
			case GameOverGoData.GoType.againNewMisson:
				Hide();
				Game.GetInstance().PlayDefaultButtonSound();
				Game.GetInstance().gameui_mission.SetCloseGameState(nextGameState);					
				Game.GetInstance().SetGameState(Game.e_gameState.Missions);					
				break;
			case GameOverGoData.GoType.newMapExplor:
			case GameOverGoData.GoType.chooseStartMap:
				Hide();
				Game.GetInstance().PlayDefaultButtonSound();
				Game.GetInstance().gameUI_map.SetCloseGameState(nextGameState);					
				Game.GetInstance().SetGameState(Game.e_gameState.Map);					
				break;
			case GameOverGoData.GoType.trainUpLevel:
			case GameOverGoData.GoType.upkeepTrain:
			case GameOverGoData.GoType.newTrainCanBuy:
				Hide();
				Game.GetInstance().PlayDefaultButtonSound();
				Game.GetInstance().gameUI_trainScreen.SetCloseGameState(nextGameState);					
				Game.GetInstance().SetGameState(Game.e_gameState.TrainScreen);					
				break;
			default:
				break;
		}
	}
	/// <summary>
	/// Opens the slot-0 suggestion and drops it from the queue. On the next Show, generateGoList
	/// re-adds it if its condition still holds: at the front, or at the end for missionRewardCost
	/// and upkeepTrain.
	/// </summary>
	public void goButton1(){
		_go(goList[0]);
		goList.Remove (goList[0]);
		Game.GetInstance().PlayDefaultButtonSound();
	}
	/// <summary>
	/// Same as goButton1 for slot 1. Each type occurs only once in the list, so Remove takes
	/// exactly that entry.
	/// </summary>
	public void goButton2(){
		_go(goList[1]);
		goList.Remove (goList[1]);
		Game.GetInstance().PlayDefaultButtonSound();
	}
	/// <summary>
	/// Rebuilds the progress track toward the current long-term objective. It clears the container,
	/// lays the track, and places a train at the progress reached before this game, storing start
	/// and end positions and passenger counts for _Update to animate.
	/// </summary>
	private void populateProgress () {
		gameOverProgressTrain = null;
		
		RectTransform parentRt = gameOverProgressTrainContainer.GetComponent<RectTransform>();
		for (int i = parentRt.childCount - 1; i >= 0; i--) {
			Transform child = parentRt.GetChild(i);
			Destroy(child.gameObject);
		}
		
		gameOverProgressLongTermObjective = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID(CLsaveData.GetInstance().currentLongTermUnlockID);
		// With no objective, marking progress as seen makes Show skip the progress animation
		// times, and _Update's progress block stays off because the objective field is null.
		if (gameOverProgressLongTermObjective == null) {
			// no long term objectives available, don't show anything in this panel...
			gameOverHaveSeenProgress = true;
			return;
		}
		
		int totalPassengersRequired = gameOverProgressLongTermObjective.passengersRequired;
		int totalPassengersAlreadyDeliveredOnThisTrack = CLsaveData.GetInstance().currentLongTermUnlockProgress;
		int passengersDeliveredThisGame = Game.GetInstance().passengersDroppedOffThisGame;
		// The post-game total is capped at the requirement, so neither the train nor the counter
		// runs past the goal.
		int totalPassengersAfterThisGame = Mathf.Min(totalPassengersAlreadyDeliveredOnThisTrack + passengersDeliveredThisGame, totalPassengersRequired);
		float y = 0f;
		// Lays seven track pieces, each 110 units apart, placed leftward from the container origin
		// (i = 6 sits at 0).
		for (int i = 0; i < 7; i++) {
			float x = -110 * (float)(6-i);
			GameObject track = GameObject.Instantiate(prefab_game_over_track);
			RectTransform trackRt = track.GetComponent<RectTransform>();
			trackRt.anchoredPosition = new Vector2(x, y);
			trackRt.transform.SetParent(gameOverProgressTrainContainer.transform, false);				
		}	
		
		float containerWidth = parentRt.rect.size.x;
		// The train's path runs from 100 units inside the container's left edge to its origin at x
		// = 0.
		float startX = -containerWidth + 100;
		float endX = 0f;
		
		float fracFrom = (float)totalPassengersAlreadyDeliveredOnThisTrack / (float)totalPassengersRequired;
		float fracTo = (float)totalPassengersAfterThisGame / (float)totalPassengersRequired;
		// When this game added progress, the two fractions are pushed apart so a small gain still
		// moves the train visibly. This example treats MapRange_clamp as a clamped linear remap,
		// as its uses here suggest. With a requirement of 100, 20 delivered before and 3 this
		// game, fracFrom is 0.2 and fracTo 0.23. The shift is min(0.05, 0.07) = 0.05, so fracFrom
		// becomes 0.95 × 0.2 = 0.19 and fracTo becomes 0.23 + 0.05 × 0.77 ≈ 0.27. With no gain the
		// shift is 0.
		float shiftAmount = fracTo <= fracFrom ? 0f : Mathf.Min(0.05f, 0.1f - (fracTo - fracFrom));
		fracFrom = CLutil.MapRange_clamp(1.0f - shiftAmount, 0f, 1f, 0f, fracFrom);
		fracTo = CLutil.MapRange_clamp(shiftAmount, 0f, 1f, fracTo, 1f);

		// Converts the fractions into x positions along the path. With a container 700 wide,
		// startX is -600, so a fraction of 0.19 lands at -486.
		float trainStartX = CLutil.MapRange_clamp(fracFrom, 0f, 1f, startX, endX);
		float trainEndX = CLutil.MapRange_clamp(fracTo, 0f, 1f, startX, endX);
		
		float trainX = trainStartX;
		float trainY = 6f;	
		GameObject trainGo = GameObject.Instantiate(prefab_game_over_train);
		RectTransform trainRt = trainGo.GetComponent<RectTransform>();
		trainRt.anchoredPosition = new Vector2(trainX, trainY);
		trainRt.transform.SetParent(gameOverProgressTrainContainer.transform, false);
		
		gameOverProgressTrain = trainGo;
		gameOverProgressTrainStartX = trainStartX;
		gameOverProgressTrainEndX = trainEndX;
		gameOverProgressStartPassengers = totalPassengersAlreadyDeliveredOnThisTrack;
		gameOverProgressEndPassengers = totalPassengersAfterThisGame;
		// The last-passenger count starts at the pre-game total, so _Update plays a sound only
		// when the displayed number climbs above it.
		gameOverProgressLastPassengers = totalPassengersAlreadyDeliveredOnThisTrack;
		gameOverProgressTrainTime = 0f;
		
		gameOverProgressIsPopulated = true;
	}

	/// <summary>
	/// Prepares a fresh showing: refreshes the go buttons and album badge, decides on the
	/// screenshot, and builds the timeline. The per-game flags are read before being set at the
	/// end, so only the first call in a game gets the longer progress pause and the screenshot.
	/// </summary>
	public void Show () {
		// A player with no spins left gets one here when alwaysGetFreeSpin is on. This happens
		// before _Update checks spinsRemaining to decide whether the fruity panel appears.
		if (CLsaveData.GetInstance().spinsRemaining == 0 && GameManager.GetInstance().alwaysGetFreeSpin) {
			CLsaveData.GetInstance().AddSpin();
		}

		replayButton.gameObject.SetActive(false);
		generateGoList();
		showGoList();

		int unseenDroppedOff = CLsaveData.GetInstance().GetNumUnseenDroppedOffPassengers();
		if (unseenDroppedOff > 0) {
			albumNumberOverlayText.text = "" + unseenDroppedOff;
			albumNumberOverlay.SetActive(true);
		} else {
			albumNumberOverlay.SetActive(false);
		}
		
		// The screenshot is used only when sharing is enabled, this game's distance reaches
		// screenshotMinScore, and none was shown earlier in this game.
		gameOverShouldShowScreenshot = GameManager.GetInstance().enableScreenShotSharing && Game.GetInstance().distanceTravelledThisGame >= Game.GetInstance().screenshotMinScore && !gameOverHaveSeenScreenshot;
		
		bool haveSeenGameOverText = Game.GetInstance().gameOverHaveSeenGameOverText;
		
		// Example for a first showing with an objective, no progress animation and no screenshot:
		// t0 0.1, t1 1.1, t2 1.4, t2a = t2b = 1.4, t3 1.9, t4 2.0, t5 2.1, t6 2.2, t7 = t8 = 2.2,
		// t9 3.7. Once the game-over text has been seen, t0 becomes -1 and t1 and t2 drop to 0.1.
		t0 = haveSeenGameOverText ? -1f : 0.1f;
		t1 = haveSeenGameOverText ? 0.1f : t0 + 1f; // duration Game.GetInstance().gameUI_gameOverText
		
		Game.GetInstance().gameOverHaveSeenGameOverText = true;
		
		// Progress is animated only when passengers were collected this game and the progress has
		// not yet been shown. In that case the train moves from t2 + 0.5 to t2 + 1.0.
		bool isAnimatingProgress = Game.GetInstance().passengersCollectedThisGame > 0 && !gameOverHaveSeenProgress;
		t2 = haveSeenGameOverText ? 0.1f : t1 + 0.3f;
		t2a = isAnimatingProgress ? t2 + 0.5f : t2;
		t2b = isAnimatingProgress ? t2 + 1.0f : t2;
		t3 = t2b + ((gameOverProgressLongTermObjective != null) ? (gameOverHaveSeenProgress ? (0.1f) : (0.5f)) : (0f)); // duration of progress update duration, if any
		t4 = t3 + 00.1f; // duration to fruity button appear
		t5 = t4 + 00.1f; // duration to continue button appear
		t6 = t5 + 00.1f; // duration of continue buttons animate showing
		// Only when a screenshot is shown do t7 and t8 differ, by 3 seconds; _Update uses that
		// difference as its signal to show and hide it.
		t7 = t6 + (gameOverShouldShowScreenshot ? 00.1f : 0f); // screenshot delay
		t8 = t7 + (gameOverShouldShowScreenshot ? 3.0f : 0f); // duration of screenshot
		t9 = t8 + 1.5f; // duration until split up from screenshot disappearing to animations at end for exiting this state

		gameOverHaveSeenScreenshot = true;
		gameOverHaveSeenProgress = true;
	}

	/// <summary>
	/// Keeps the root object active and sends every panel offscreen by clearing its animator's
	/// "onscreen" flag, so the animators play their hidden state. The replay button, by contrast,
	/// is deactivated outright.
	/// </summary>
	public void Hide () {		
		gameOverEndUI.SetActive(true);		
		gameOverGo1.SetBool("onscreen", false);
		gameOverGo2.SetBool("onscreen", false);
		gameOverProgressAnimator.SetBool("onscreen", false);
		gameOverTimedFreeGiftAnimator.SetBool("onscreen", false);
		gameOverFruityAnimator.SetBool("onscreen", false);
		gameOverRestartAnimator.SetBool("onscreen", false);
		gameOverBottomButtonsAnimator.SetBool("onscreen", false);
		gameOverScreenShotAnimator.SetBool("onscreen", false);
		replayButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Per-frame driver. While the state is active, it fires each reveal once its time is crossed
	/// and refreshes the gift countdown and progress panel. While exiting, it retracts panels on
	/// its own fixed schedule and finally leaves the state.
	/// </summary>
	public void _Update (float deltaTime) {
		// Could be heavy-ish...
		leaderboardButton.GetComponent<Button>().interactable = GameManager.GetInstance().GetComponent<CLgameCenterManager>().AreLeaderboardsAvailable();
		achievementsButton.GetComponent<Button>().interactable = GameManager.GetInstance().GetComponent<CLgameCenterManager>().AreAchievementsAvailable();
		
		if (!Game.GetInstance().currentStateIsExiting) {
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t0)) {
				Game.GetInstance().gameUI_gameOverText.Show();
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t1)) {
				Game.GetInstance().gameUI_gameOverText.Hide();
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t2)) {			
				// Show go buttons
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);
				gameOverGo1.SetBool("onscreen", true);
				gameOverGo2.SetBool("onscreen", true);
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t3)) {
				// Show timed gift promo
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);
				gameOverTimedFreeGiftAnimator.SetBool("onscreen", true);	
			}
			
			// spinsRemaining is read only when t4 is reported crossed, so the fruity panel depends
			// on the spin count at that moment.
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t4) && CLsaveData.GetInstance().spinsRemaining > 0) {				
				// Show fruity promo
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);
				gameOverFruityAnimator.SetBool("onscreen", true);				
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t5) ) {
				// Show restart button
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);
				gameOverRestartAnimator.SetBool("onscreen", true);				
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t6) ) {
				// Show bottom buttons
				gameOverBottomButtonsAnimator.SetBool("onscreen", true);				
			}
			
			// The t7 != t8 guard skips both screenshot steps when Show decided against a
			// screenshot.
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t7) && t7 != t8) {
				// Show screenshot
				showScreenshot();				
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t8) && t7 != t8) {
				// Hide screenshot
				hideScreenshot();
			}
			
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t9)) {				
				// The popup chain runs once per game; a tutorial game is only marked, with no rating
				// dialog or tip. Whether or not one appears, the flag ends up true.
				if (!gameOverHaveSeenPopup) {
					if (Game.GetInstance().isTutorial) {
						gameOverHaveSeenPopup = true;
					} else if (Game.GetInstance().TryToShowRatingDialog()) {				
						gameOverHaveSeenPopup = true;

					} else if (Game.GetInstance().TryToShowTip()) {				
						gameOverHaveSeenPopup = true;

					} else {
						gameOverHaveSeenPopup = true;
					}
				}

				// Runs every time t9 is crossed, whatever the state of the popup flag.
				GameManager.GetInstance().ConsiderReloadingFriendsScores();
			}			
			
			// Refreshed every frame. While the gift is pending, the countdown shows and the button
			// is hidden; otherwise the ready text and button show. alwaysGetFreeGift forces the
			// ready state.
			int timeToFreeGift = CLsaveData.GetInstance().GetTimeToFreeGift();
			if (timeToFreeGift > 0 && !GameManager.GetInstance().alwaysGetFreeGift) {
				string timeFormat = LanguageManager.Instance.GetTextValue("GameOverEnd.FreeGiftTimeTextFormat");
				gameOverTimedFreeGiftText.enabled = false;
				gameOverTimedFreeGiftCountdownText.enabled = true;
				// If Format_HHMM drops the seconds, 30 seconds left becomes 89 and reads as one
				// minute, and 61 becomes 120, or two minutes. The display never shows zero minutes
				// while time remains.
				gameOverTimedFreeGiftCountdownText.text = string.Format(timeFormat, CLutil.Format_HHMM(timeToFreeGift + 59)); // +59 to hide seconds being 0
				gameOverTimedFreeGiftButton.SetActive(false);

			} else {
				gameOverTimedFreeGiftCountdownText.enabled = false;
				gameOverTimedFreeGiftText.enabled = true;
				gameOverTimedFreeGiftButton.SetActive(true);
			}
			
			if(gameOverProgressLongTermObjective!=null){
				var rt = gameOverProgressTrain.GetComponent<RectTransform>();
				Vector2 anchoredPosition = rt.anchoredPosition;
				// The train x and the counter are both remapped from game-state age over t2a..t2b.
				// Before t2a they hold their start values, and after t2b their end values.
				anchoredPosition.x = CLutil.MapRange_clamp(Game.GetInstance().gameStateAge, t2a, t2b, gameOverProgressTrainStartX, gameOverProgressTrainEndX);
				rt.anchoredPosition = anchoredPosition;
				
				int totalPassengersAfterThisGame = Mathf.RoundToInt(CLutil.MapRange_clamp(Game.GetInstance().gameStateAge, t2a, t2b, gameOverProgressStartPassengers, gameOverProgressEndPassengers));
				
				string format = LanguageManager.Instance.GetTextValue("GameOverEnd.ProgressPassengersDroppedOffTextFormat");
				gameOverProgressUnlockPassengersText.text = string.Format(format, totalPassengersAfterThisGame, gameOverProgressLongTermObjective.passengersRequired);
				
				// The counter only rises. Each increase plays the passenger sound, or the unlock
				// sound when the count reaches passengersRequired, and
				// gameOverProgressLastPassengers stops the sound repeating for the same value.
				if (totalPassengersAfterThisGame > gameOverProgressLastPassengers) {
					if (totalPassengersAfterThisGame < gameOverProgressLongTermObjective.passengersRequired) {
						Game.GetInstance().uiAudioSource.PlayOneShot(progressPassengerSound);
					} else {
						Game.GetInstance().uiAudioSource.PlayOneShot(progressUnlockSound);
					}
					gameOverProgressLastPassengers = totalPassengersAfterThisGame;
				}
				
				string nextUnlockRewardName = LanguageManager.Instance.GetTextValue(gameOverProgressLongTermObjective.rewardNameKey);
				// The unlocked text appears only once the count has reached the requirement and
				// the train has arrived at its end x.
				if (totalPassengersAfterThisGame < gameOverProgressLongTermObjective.passengersRequired || anchoredPosition.x < gameOverProgressTrainEndX) {
					format = LanguageManager.Instance.GetTextValue("GameOverEnd.ProgressNextUnlockTextFormat");
					gameOverProgressNextUnlockTitleText.text = string.Format(format, nextUnlockRewardName);
				} else {
					float t = Game.GetInstance().gameStateAge;
					// Makes the unlocked title blink by switching the color argument each half
					// second: an age of 3.2 gives yellow, 3.7 gives white.
					string colorMaybe = t - Mathf.Floor(t) < 0.5f ? "yellow" : "white";
					format = LanguageManager.Instance.GetTextValue("GameOverEnd.ProgressUnlockedTextFormat");
					gameOverProgressNextUnlockTitleText.text = string.Format(format, colorMaybe, nextUnlockRewardName);
				}
				
				gameOverProgressImage.enabled = true;
				gameOverProgressImage.sprite = gameOverProgressLongTermObjective.sprite;
			}else{
				// Handles the case where populateProgress found no objective.
				gameOverProgressImage.enabled = false;
			}

		} else { // exiting

			// Exit schedule in exit-age seconds: the game-over text, progress and go 1 at 0.1, go
			// 2 at 0.2, the gift panel and replay button at 0.3, fruity at 0.4, restart at 0.5,
			// bottom buttons and screenshot at 0.6, and the state change at 0.9.
			float exitT = .1f;
			float exitT3 = exitT;
			float exitT2 = exitT;
			float exitT2b = exitT2 + .1f;
			float exitT4 = exitT2b + .1f;
			float exitT5 = exitT4 + .1f;
			float exitT6 = exitT5 + .1f;
			float exitT7 = exitT6 + .1f;
			float exitT8 = exitT7 + .3f;
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT)) {
				Game.GetInstance().gameUI_gameOverText.Hide();
			}
			
			// The GetBool checks make each disappear sound play only for a panel that is actually
			// on screen.
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT3) && gameOverProgressAnimator.GetBool("onscreen")) {
				Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
				gameOverProgressAnimator.SetBool("onscreen", false);
			}
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT2) && gameOverGo1.GetBool("onscreen")) {
				Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
				gameOverGo1.SetBool("onscreen", false);
			}

			if (Game.GetInstance().exitAgeCrossedThreshold(exitT2b) && gameOverGo2.GetBool("onscreen")) {
				Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
				gameOverGo2.SetBool("onscreen", false);
			}

			
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT4)) {
				if (gameOverTimedFreeGiftAnimator.GetBool("onscreen")) {
					Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
					gameOverTimedFreeGiftAnimator.SetBool("onscreen", false);
				}
				
				replayButton.gameObject.SetActive(false);
			}
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT5) && gameOverFruityAnimator.GetBool("onscreen")) {
				Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
				gameOverFruityAnimator.SetBool("onscreen", false);
			}
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT6) && gameOverRestartAnimator.GetBool("onscreen")) {
				Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
				gameOverRestartAnimator.SetBool("onscreen", false);
			}
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT7)) {
				gameOverBottomButtonsAnimator.SetBool("onscreen", false);
				hideScreenshot();
			}
			
			if (Game.GetInstance().exitAgeCrossedThreshold(exitT8)) {
				// A compulsory ad is considered only when leaving toward Loading; any other next
				// state is switched to at once. When an ad starts, SwitchToNextState is left to
				// the ad callbacks.
				if (Game.GetInstance().nextGameState == Game.e_gameState.Loading &&
				    shouldShowCompulsoryAd ()) {					
					showCompulsoryAdOrRestart();					
				} else {
					Game.GetInstance().SwitchToNextState();					
				}
			}
		}
	}
	
	/// <summary>
	/// Returns false with no side effects when the screenshot is already up. The flash trigger is
	/// skipped in tutorials and when sharing is off, but the sound and panel still play.
	/// </summary>
	private bool showScreenshot () {
		if (gameOverScreenShotAnimator.GetBool("onscreen")) {
			return false;
		}
		
		if (GameManager.GetInstance().enableScreenShotSharing && !Game.GetInstance().isTutorial) {
			gameOverScreenShotFlashAnimator.SetTrigger("flash");
		}
		
		Game.GetInstance().uiAudioSource.PlayOneShot(screenshotAppearSound);
		gameOverScreenShotAnimator.SetBool("onscreen", true);
		
		return true;
	}
	
	/// <summary>
	/// Returns whether it actually hid the panel. OnScreenShotPressed relies on this to play the
	/// button sound only on a real hide.
	/// </summary>
	private bool hideScreenshot () {
		if (!gameOverScreenShotAnimator.GetBool("onscreen")) {
			return false;
		}
		
		Game.GetInstance().uiAudioSource.PlayOneShot(screenshotDisappearSound);
		gameOverScreenShotAnimator.SetBool("onscreen", false);
		return true;
	}
	
	/// <summary>
	/// Pulses the share button once the screenshot's hide animation reports it has completed.
	/// </summary>
	public void OnScreenShotDisappearAnimCompleted () {
		gameOverBottomButtonsAnimator.SetTrigger("pulse share");
	}

	/// <summary>
	/// Clears the per-game flags so the next Show runs the full timeline with progress, screenshot
	/// and popup. The game-over text flag lives on Game and is not reset here.
	/// </summary>
	public void OnNewGame () {
		gameOverHaveSeenProgress = false;
		gameOverHaveSeenPopup = false;
		gameOverProgressIsPopulated = false;
		gameOverHaveSeenScreenshot = false;
	}
	
	/// <summary>
	/// Back goes through the restart handler, so it inherits that handler's age and exit guards.
	/// </summary>
	public void HandleBackButton () {
		OnRestartButtonPressed();
	}
	
	public void OnTimedFreeGiftButtonPressed () {
		// Presses in the state's first second are ignored, the same guard used by the other
		// buttons here, so taps during the reveal do not navigate.
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().SetNextGameState(Game.e_gameState.FreeGift);
	}
	
	public void OnFruityButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().SetNextGameState(Game.e_gameState.Fruity);
	}
	
	public void OnSettingsButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();
		
		// Settings is told to close back into GameOver_End, so returning from it re-enters this
		// state.
		if (Game.GetInstance().gameState == Game.e_gameState.GameOver_End) {
			Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.GameOver_End);
			Game.GetInstance().SetNextGameState(Game.e_gameState.Settings);

		} else {
			Debug.LogError("This shouldn't happen");
		}
		
	}
	
	public void OnScreenShotPressed () {
		if (hideScreenshot()) {
			Game.GetInstance().PlayDefaultButtonSound();
		}
	}
	
	public void OnShareButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();

		if (Game.GetInstance().gameState == Game.e_gameState.GameOver_End) {
			// Takes a screenshot first if none exists, then shares it as a JPEG at quality 95.
			// Without permission it only asks for it; the share is not retried, so the player must
			// press again.
			if (!GameManager.GetInstance().GetComponent<ScreenShot>().haveScreenShot) {
				GameManager.GetInstance().GetComponent<ScreenShot>().DoScreenShot();
			}
			
			if (SPAndroidShare.CheckPermissions()) {StuckPixel.SPAndroidShare .ShareByteArray(ScreenShot.texture.EncodeToJPG(95), "", "", true, false);}
            else  {SPAndroidShare.AskPermission();}
		} else {
			Debug.LogError("This shouldn't happen");
		}
		
	}
	
	public void OnAlbumButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();
		// Album closes back into whatever state is current, unlike the go-button route, which
		// closes into Loading.
		Game.GetInstance().gameUI_album.SetCloseGameState(Game.GetInstance().gameState);
		Game.GetInstance().SetNextGameState(Game.e_gameState.Album);
	}
	
	public void OnStoreButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();
		
		if (Game.GetInstance().gameState == Game.e_gameState.GameOver_End) {
			Game.GetInstance().gameUI_store.SetCloseGameState(Game.e_gameState.GameOver_End);
			Game.GetInstance().SetNextGameState(Game.e_gameState.Store);

		} else {
			Debug.LogError("This shouldn't happen");
		}
		
	}
	
	public void OnLeaderboardButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();	
		
		if (Game.GetInstance().gameState == Game.e_gameState.GameOver_End) {
			GameManager.GetInstance().GetComponent<CLgameCenterManager>().ShowLeaderboard();
			
		} else {
			Debug.LogError("This shouldn't happen");
		}
		
	}
	
	public void OnAchievementsButtonPressed () {
		if (Game.GetInstance().gameStateAge < 1.0f) {
			return;
		}
		
		Game.GetInstance().PlayDefaultButtonSound();	
		
		if (Game.GetInstance().gameState == Game.e_gameState.GameOver_End) {
			GameManager.GetInstance().GetComponent<CLgameCenterManager>().ShowAchievements();
			
		} else {
			Debug.LogError("This shouldn't happen");
		}
		
	}
	
	public void OnRestartButtonPressed () {
		// Also refused while exiting, so a second press cannot restart during the exit sequence.
		if (Game.GetInstance().gameStateAge < 1.0f || Game.GetInstance().currentStateIsExiting) {
			return;
		}
		Game.GetInstance().PlayDefaultButtonSound();
		
		if (Game.GetInstance().gameState == Game.e_gameState.GameOver_End) {			
			Game.GetInstance().DoRestart();
			
		} else {
			Debug.LogError("This shouldn't happen");
		}
		
	}

	/// <summary>
	/// All three checks must pass: at least minTimeBetweenCompulsoryAds since lastAdShownTime, at
	/// least five skips since the last ad, and ads not switched off by purchase. For example, with
	/// the last ad at 1000, now = 1899 returns false, while now = 1900 with 5 skips and no purchase
	/// returns true. Owning the purchase suppresses ads only when adsEnabled is also false.
	/// </summary>
	private bool shouldShowCompulsoryAd () {
		if (CLutil.GetCurrentTimestamp() < CLsaveData.GetInstance().lastAdShownTime + minTimeBetweenCompulsoryAds) {
			return false;
		}

		if (CLsaveData.GetInstance().numAdSkipsSinceLastAdShown < minAdSkipsBetweenCompulsoryAds) {
			return false;
		}
		
		if (CLsaveData.GetInstance().disableAdsOwned && !CLsaveData.GetInstance().adsEnabled) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// When ShowAd starts an ad, the view is recorded and the state change waits for a callback.
	/// When it cannot, the unavailability is logged to analytics and the state changes at once. The
	/// skip, fail and reward-accepted callbacks each end in SwitchToNextState.
	/// </summary>
	private void showCompulsoryAdOrRestart () {
		if (GameManager.GetInstance().GetComponent<CLadManager>().ShowAd(CLadManager.e_adLocation.EndGame, OnCompulsoryAdShown, OnCompulsoryAdSkipped, OnCompulsoryAdFailed)) {
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordAdView(CLanalytics.AdViewReason.Compulsory);
			CLsaveData.GetInstance().RecordAdShown();
		} else {
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordAdNotAvailable(CLanalytics.AdViewReason.Compulsory);		
			Game.GetInstance().SwitchToNextState();
		}
	}

	/// <summary>
	/// A finished ad shows a thanks dialog naming the reward. The state change waits until that
	/// dialog's button calls OnCompulsoryAdRewardAccepted.
	/// </summary>
	private void OnCompulsoryAdShown () {
		Debug.Log("The ad was successfully shown.");
		
		string body = string.Format(LanguageManager.Instance.GetTextValue("Dialog.CompulsaryAdThanksBodyFormat"), coinRewardForCompulsoryAd);
		string buttonText = LanguageManager.Instance.GetTextValue("Dialog.CompulsaryAdThanksButton");
		Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(body, buttonText, OnCompulsoryAdRewardAccepted, false);
	}
	
	private void OnCompulsoryAdSkipped () {
		Debug.Log("The ad was skipped before reaching the end.");
		Game.GetInstance().SwitchToNextState();
	}
	
	private void OnCompulsoryAdFailed () {
		Debug.LogError("The ad failed to be shown.");
		Game.GetInstance().SwitchToNextState();
	}
	
	/// <summary>
	/// Credits and saves the coins before switching state, so the reward is saved before leaving
	/// this screen.
	/// </summary>
	private void OnCompulsoryAdRewardAccepted () {
		Game.GetInstance().uiAudioSource.PlayOneShot(compulsoryAdRewardSound);
		
		CLsaveData.GetInstance().AddMoney(coinRewardForCompulsoryAd, true, false);
		CLsaveData.GetInstance().Save();
		
		Game.GetInstance().SwitchToNextState();
	}
}
