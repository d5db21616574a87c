using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

using UnityEngine.Advertisements;

/// <summary>
/// Expects GroundList, TrackList, Train, CharacterGroupsLookahead, GameUI3D, CLanalytics,
/// CLnotificationsManager and CLgameCenterManager components on the same GameObject, because they
/// are fetched with GetComponent here and not assigned in the editor.
/// </summary>
public class Game : MonoBehaviour {

	/// <summary>
	/// Both tutorial mappings take distanceTravelledThisGame as input, and their outputs are
	/// doubled in GetBufferAndBaseTrainSpeed. The start and final values are blended by the
	/// player's recorded tutorial failures, from 0 to 4.
	/// </summary>
	[Header("Train Speed / Controls")]
	public NonLinearMapping scoreToSpeedTutorialInitial;
	public NonLinearMapping scoreToSpeedTutorialFinal;

	/// <summary>
	/// Blended by totalGamesPlayed from 5 to 20, so new players start on the initial curve and
	/// reach the final one after twenty games.
	/// </summary>
	public NonLinearMapping scoreToSpeedInitial;
	public NonLinearMapping scoreToSpeedFinal;

	/// <summary>
	/// The input is distance travelled since the last continue, not total distance, so the speed
	/// change after a continue restarts from zero.
	/// </summary>
	public NonLinearMapping scoreToSpeedMultiplierAfterContinue;

	/// <summary>
	/// Distance the buffer must run past the track end before the move straight ahead is tried.
	/// Because it is checked before the maxDistPastEnd block test, a value at or below 0.5 means
	/// the straight move is always tried before the buffer counts as blocked.
	/// </summary>
	[Range(0f, 2f)]
	public float turnThreshold = 0.5f;

	/// <summary>
	/// The shake ranges are sampled separately for X and Y by addCameraShake, and each new shake
	/// replaces the previous one.
	/// </summary>
	public float shakeSpeedMin;
	public float shakeSpeedMax;

	public float shakeIntensityMin;
	public float shakeIntensityMax;

	/// <summary>
	/// Units of shake amount removed per second of game time. An amount of 1 with damping 2 fades
	/// out in about half a second.
	/// </summary>
	public float shakeDamping;
	
	/// <summary>
	/// Directional light whose color, intensity and shadow strength are blended between ground
	/// types by lightingUpdate.
	/// </summary>
	public Light light;

	// // // // // // // // //

	[Header("Tutorial")]
	public int[] tutorialOrder;

	// // // // // // // // //
	
	[Header("Train Distance Debug")] // Set in editor
	public bool trainDistanceDebugEnabled;
	public GameObject trainDistanceDebugUI;
	public GameObject trainDistanceDebug_min;
	public GameObject trainDistanceDebug_mid;
	public GameObject trainDistanceDebug_max;
	public GameObject trainDistanceDebug_trainTarget;
	public GameObject trainDistanceDebug_trainActual;
		
	// // // // // // // // //
	
	public NonLinearMapping pickupBoxChance;
	
	/// <summary>
	/// The lower bound used when a buffer collision shrinks the gap the train keeps behind the
	/// buffer.
	/// </summary>
	public NonLinearMapping trainTargetDistanceBehind;
	/// <summary>
	/// Upper caps on how far pickups and drop-offs can push the gap out. maxPickup also decides
	/// which decay rate applies when the gap shrinks back.
	/// </summary>
	public NonLinearMapping trainTargetDistanceBehind_maxPickup;
	public NonLinearMapping trainTargetDistanceBehind_maxDropoff;
	/// <summary>
	/// Seconds after the last collision shrink before the gap starts growing back toward
	/// trainTargetDistanceBehind_initial.
	/// </summary>
	public NonLinearMapping trainTargetDistanceBehind_timeBeforeIncrease;
	public NonLinearMapping trainTargetDistanceBehind_increaseOnPickup;
	public NonLinearMapping trainTargetDistanceBehind_increaseOnDropoff;
	public NonLinearMapping trainTargetDistanceBehind_decreaseOnCollision;
	/// <summary>
	/// Width of the random band added on top of the base gap. The target swings between the low
	/// third and the top third of this band every few seconds.
	/// </summary>
	public float trainTargetDistanceBehind_randomRange;
	
	public NonLinearMapping trainMaxSpeedMultiplier_initial;
	public NonLinearMapping trainMaxSpeedMultiplier_final;
	
	public NonLinearMapping trainMaxSpeedOffset_initial;
	public NonLinearMapping trainMaxSpeedOffset_final;

	// // // // // // // // //

	[Header("Cameras")] // Set in editor
	public GameObject cam_main_persp;
	/// <summary>
	/// On a crash it is placed 15 units back along its own forward axis from the train front, and
	/// the score text under it is filled in.
	/// </summary>
	public GameObject screenShotCamera;
	public GameObject ui_3d;
	public Text screenShotScoreText;

	// // // // // // // // //

	[Header("Bubble Prefabs")] // Set in editor
	public GameObject prefab_bubble_happy;
	public GameObject prefab_bubble_unhappy;
	public GameObject prefab_bubble_sad;
	public GameObject prefab_bubble_new;

	// // // // // // // // //

	[Header("Track Prefabs")] // Set in editor
	public GameObject prefab_track_straight_1;
	public GameObject prefab_track_left_1;
	public GameObject prefab_track_right_1;

	// // // // // // // // //

	[Header("Other Prefabs")] // Set in editor
	public GameObject prefab_pickup_coin;
	public GameObject prefab_pickup_box;
	public GameObject prefab_pickup_coin_newyear;
	public GameObject prefab_pickup_box_newyear;
	public GameObject prefab_explosion;
	public GameObject prefab_plane;
	public GameObject prefab_PassangerCoin;
	public GameObject prefab_tutorial_bits;

	// // // // // // // // //

	[Header("Audio")] // Set in editor
	public GameObject audioListener;
	/// <summary>
	/// Exactly two managers are used. startAmbienceForGroundType flips between indexes 0 and 1, so
	/// a new clip can start on one while the other stops.
	/// </summary>
	public AmbienceManager[] ambienceManagers;
	public AudioClip changeDirectionSound;
	public AudioClip getCoinSound;
	public AudioClip getTokenSound;
	/// <summary>
	/// Played in turn for pickups less than a second apart, and reset to the first clip after a
	/// one-second gap.
	/// </summary>
	public AudioClip[] pickupPassengerSounds;
	public AudioClip dropOffPassengerSound;
	public AudioClip bufferBlockedSound;
	public AudioClip trainCrashSound;
	public AudioClip trainFullSound;
	public AudioClip newHighScoreSound;
	public AudioClip newGroundTypeSound;
	public AudioClip ratingDialogSound;
	public AudioClip tipDialogSound;

	// // // // // // // // //

	[Header("Misc")] // Set in editor
	public Transform groundParent;
	public Transform trackParent;
	public Transform dynamicObjectParent;

	// // // // // // // // //

	[Header("UI - Screens")] // Set in editor
	public GameUI_Loading gameUI_loading;
	public GameUI_StartScreen gameUI_startScreen;
	public GameUI_GroundTypesScreen gameUI_groundTypesScreen;
	public GameUI_TrainScreen gameUI_trainScreen;
	public GameUI_DebugMenu gameUI_debugMenu;
	public GameUI_CoinStore gameUI_coinStore;
	public GameUI_Game gameUI_game;
	public GameUI_Tutorial gameUI_tutorial;
	public GameUI_Risers gameUI_risers;
	public GameUI_Pause gameUI_pause;
	public GameUI_AboutToContinue gameUI_aboutToContinue;
	public GameUI_GameOverText gameUI_gameOverText;
	public GameUI_GameOverContinue gameUI_gameOverContinue;
	public GameUI_GameOverMission gameUI_gameOverMission;
	public GameUI_GiftPackage gameUI_giftPackage;
	public GameUI_GameOverEnd gameUI_gameOverEnd;
	public GameUI_FreeGift gameUI_freeGift;
	public GameUI_Fruity gameUI_fruity;
	public GameUI_Settings gameUI_settings;
	public GameUI_StartOpen gameUI_startOpen;
	public GameUI_Map gameUI_map;
	public GameUI_Store gameUI_store;
	public GameUI_Language gameUI_language;
	public GameUI_Credits gameUI_credits;
	public GameUI_Album gameUI_album;
	public GameUI_DialogManager gameUI_dialogManager;
	public GameObject tutorialHighlightUI;
	public RectTransform passengersTutorialHighlightLocator;

	public GameUI_Missions gameui_mission;

	public SencondComfirm sencondComfirm;

	public CLpurchaseManager purchaseManager; // not a UI _element, but needs access to gameUI ones

	// // // // // // // // //

	[Header("UI - Misc")] // Set in editor
	public AudioClip defaultButtonSound;
	public AudioSource uiAudioSource;
	public GameObject waitUIObject;

	// // // // // // // // // // // // // // // // // // // // // //

	public enum e_gameState {
		Uninitialised,
		Loading,
		StartScreen,
		DebugMenu,
		GroundTypesScreen,
		TrainScreen,
		Playing,
		Paused,
		AboutToContinue,
		GameOver_Continue,
		GameOver_End,
		FreeGift,
		Fruity,
		Settings,
		Store,
		Language,
		Credits,
		Album,
		StartOpen,
		Map,
		Missions,
		GameOver_Missions,
		GiftPackage,
		SencondComfirm
	}

	/// <summary>
	/// Up moves along +Z, Down along -Z, Left along -X and Right along +X, as the move methods
	/// show. Stop is only used before the first move of a run.
	/// </summary>
	public enum e_direction {
		Stop,
		Up,
		Down,
		Left,
		Right
	}

	private enum e_gameEndReason {
		HitBuffer,
		HitTrain
	}

	// // // // // // // // //

	private static Game _instance = null;
	/// <summary>
	/// Finds the object named "Game Manager" on the first call and caches its Game component. That
	/// object must exist in the scene by then.
	/// </summary>
	public static Game GetInstance() {
		if (_instance == null) {
			_instance = GameObject.Find ("Game Manager").GetComponent<Game>();
		}
		return _instance;
	}

	// // // // // // // // //

	public bool canOpen{get;set;}
	public e_gameState gameState{get;private set;}
	/// <summary>
	/// Advanced each frame by the capped delta in _Update. lastGameStateAge keeps the value from
	/// the frame before so that gameStateAgeCrossedThreshold can fire exactly once.
	/// </summary>
	public float gameStateAge{get;private set;}
	public float lastGameStateAge{get;private set;}
	
	/// <summary>
	/// Set by SetNextGameState and cleared by SetGameState. exitAge grows by UI delta time, so exit
	/// timing still runs while game time is frozen.
	/// </summary>
	public bool currentStateIsExiting{get;private set;}
	public float exitAge{get;private set;}
	public float lastExitAge{get;private set;}
	public e_gameState nextGameState{get;private set;}
	
	/// <summary>
	/// Only advances while Playing with the buffer logic active. It is set back to 0 only on a move
	/// from StartScreen to Playing, so pauses and continues keep it.
	/// </summary>
	public float gameAge{get;private set;} // in seconds, adjusted for pause etc
	
	public GroundList groundList{get;private set;} 
	public GroundData groundData{get;private set;}
	
	public TrackList trackList{get;private set;}

	public Train train{get;private set;}

	// // // // // // // // //

	private float trainTargetDistanceBehind_base;
	private float trainTargetDistanceBehind_base_lastDecreaseGameAge;
	private float trainTargetDistanceBehind_offset;
	private float trainTargetDistanceBehind_offsetTarget;
	private float trainTargetDistanceBehind_offsetTarget_velocity;
	private float trainTargetDistanceBehind_offsetTarget_lastChangeGameAge;

	/// <summary>
	/// For example, a base of 5 and a smoothed offset of 1.2 give a target of 6.2 units behind the
	/// buffer.
	/// </summary>
	public float GetTrainTargetDistanceBehind() {		
		return trainTargetDistanceBehind_base + trainTargetDistanceBehind_offset;
	}
		
	// // // // // // // // //

	public int distanceTravelledThisGame{get;private set;}
	/// <summary>
	/// Gets half of each backward buffer step, so it uses the same units as
	/// distanceTravelledThisGame.
	/// </summary>
	public float distanceReversedThisGame{get;private set;}

	public int moneyCollectedThisGame{get;private set;}
	public int boxesCollectedThisGame{get;private set;}

	public int passengersCollectedThisGame{get;private set;}
	
	public int passengersDroppedOffThisGame{get;private set;}
	
	public int passengersDisappointedThisGame{get;private set;}
	
	public int numContinuesThisGame{get;private set;}
	
	/// <summary>
	/// Snapshot taken at each continue. The speed multiplier after a continue reads the distance
	/// past this point.
	/// </summary>
	public int distanceTravelledAtContinue{get;private set;}

	// // // // // // // // //

	public int startGroundType{get;private set;}

	public bool isTutorial{get;private set;}
	
	/// <summary>
	/// -1 means nothing is queued. A value of 0 or more, together with nextTutorial, overrides the
	/// normal choice once in chooseStartGroundType and is then cleared.
	/// </summary>
	public int nextStartGroundType{get;private set;}
	
	public bool nextTutorial{get;private set;}

	/// <summary>
	/// The ground type to request next. It starts as the start type, and a new one is picked once
	/// ground of this type is actually placed.
	/// </summary>
	public int nextGroundTypeNum{get;private set;}

	public e_direction currentDirection{get;private set;}
		
	/// <summary>
	/// Achievement counts captured when the start screen opens, so later code can compare them with
	/// values at the end of the run.
	/// </summary>
	public int startOfGame_TotalDifferentPassengersDroppedOff25{get;private set;}
	
	public int startOfGame_TotalDifferentPassengersDroppedOff50{get;private set;}

	/// <summary>
	/// At most two continues in a normal run. The first costs continueCost1 and any later one costs
	/// continueCost2.
	/// </summary>
	private int maxContinues = 2;

	private int continueCost1 = 100;
	private int continueCost2 = 200;

	// // // // // // // // //

	private float trainReverseStartDistance;
	private float trainReverseTargetDistanceMin;
	private float trainReverseTargetDistanceMax;
	
	/// <summary>
	/// The direction the player asked for. It becomes currentDirection only after a track piece in
	/// that direction is actually added.
	/// </summary>
	private e_direction wantDirection;
	private e_gameEndReason gameEndReason;
	
	/// <summary>
	/// Time.time of the last track piece added. The tutorial hints appear after a second without a
	/// move.
	/// </summary>
	private float lastMoveTime;
	
	/// <summary>
	/// The large start value means the first reading can only cross the 20 threshold downward, so
	/// AvertedCrash cannot show on the first frame.
	/// </summary>
	private float trainDistanceToCollision;

	// // // // // // // // //

	private int fullScreenWidth;
	private int fullScreenHeight;

	// // // // // // // // //

	[Header("Camera Setup")] // Set in editor
	public float smoothTime_ortho = 0.8f;

	public enum e_cameraDistance {
		Near,
		Medium,
		Far,
		Dynamic
	}
	
	public enum e_followType {
		Train_XZ,
		Train_XZ2,
		Train_Z,
		Track,
		Both_XZ,
		Both_Z,
		Track_Constrained // same as Track but doesn't move X after a certain ratio
	}
	
	public enum e_rotateType {
		Fixed1,
		Fixed2,
		Fixed3,
		Rotating
	}
	
	[Header("Camera Type")]
	public e_cameraDistance cameraDistance = e_cameraDistance.Dynamic;
	public e_followType followType = e_followType.Track_Constrained;
	public e_rotateType rotateType = e_rotateType.Fixed2;

	/// <summary>
	/// Smoothed camera target and yaw, with SmoothDamp velocities that must persist between frames.
	/// Snapping resets the velocities to zero.
	/// </summary>
	private Vector3 followPos;
	private Vector3 followPos_velocity;
	private float followRot;
	private float followRot_velocity;
	private Vector3 velocity_ortho;
	private Vector3 rotVelocity_ortho;
	private float camDist;
	private float camDist_velocity;
	
	/// <summary>
	/// Dynamic camera distance takes the larger of the X-offset and total-offset mappings between
	/// the buffer and the train. The _narrow pair applies on screens with an aspect ratio below
	/// 0.68.
	/// </summary>
	public RangeMap trackOffsetXToCamDist = new RangeMap(2f, 15f, 12f, 50f);
	public RangeMap trackOffsetZToCamDist = new RangeMap(4f, 30, 10f, 50f);
	public RangeMap trackOffsetXToCamDist_narrow = new RangeMap(2f, 15, 12f, 50f);
	public RangeMap trackOffsetZToCamDist_narrow = new RangeMap(4f, 30f, 10f, 50f);
	public float camDistSmoothTime = 1f;

	// // // // // // // // //

	[Header("Constants")]
	public int screenshotMinScore = 50;
	/// <summary>
	/// Runs shorter than this cannot be continued.
	/// </summary>
	public int continueMinScore = 50;
	public float pickupBoxChanceAtStart = 0.05f;
	public float trainTargetDistanceBehind_initial = 5f;
	/// <summary>
	/// Rates in units per second of capped frame time, used when relaxing the base gap back to
	/// trainTargetDistanceBehind_initial. The _far rate applies while the base is above the pickup
	/// cap.
	/// </summary>
	public float trainTargetDistanceBehind_increasePerSec = 0.2f;
	public float trainTargetDistanceBehind_timeBeforeDecrease = 2f;
	public float trainTargetDistanceBehind_decreasePerSec_normal = 0.5f;
	public float trainTargetDistanceBehind_decreasePerSec_far = 1.25f;
	public float trainTargetDistanceBehind_timeBetweenRandomChanges = 4f;
	[Range(1f, 80f)]
	public float reverseMinDistance = 8f;
	[Range(1f, 80f)]
	public float reverseMaxDistance = 40f;

	/// <summary>
	/// Loading never shows the start screen sooner than this. It is raised to 0.2 s past the moment
	/// loading finishes.
	/// </summary>
	private float minLoadingTime = 0.5f;

	// // // // // // // // //

	[System.Serializable]
	public struct PerfSettings {
		public int qualityLevel;
		public bool antialiasing;

		public bool only60;
	}

	[Header("Performance Settings")]
	public PerfSettings[] perfSettings_fullRes;
	public PerfSettings[] perfSettings_halfRes;

	/// <summary>
	/// Loading steps run in this order: StartLoadingLevel, LoadingLevel, then CheckingPerformance
	/// when needed, then WaitForMinimumTime, and back to Idle.
	/// </summary>
	private enum LoadingState {
		Idle,
		StartLoadingLevel,
		LoadingLevel,
		CheckingPerformance,
		WaitForMinimumTime
	}

	/// <summary>
	/// Twenty frame intervals per candidate setup, filled in by perfCheckUpdate and summarised in
	/// perfCheckEnd.
	/// </summary>
	private class PerfResults {
		public float[] perfCheckTimes;
		public float min;
		public float total;
		public float max;
	}

	private LoadingState loadingState;
	private float loadingTimeSinceStart;
	private bool haveDonePerfCheck;
	private bool halfRes;
	private int perfCheckStage;
	private int perfCheckCount;
	private float perfCheckLastTime;
	private PerfSettings[] perfSettings;
	private PerfResults[] perfResults;

	// // // // // // // // //

	class PickupCharacterListEntry {
		public int characterID;
		public GameObject gameObject;
		public Vector3 fromPos;
		public Transform toTransform;
		public float frac;
	}

	// // // // // // // // //

	class DropoffCharacterListEntry {
		public GameObject gameObject;
		public int characterID;
		public Transform fromTransform;
		public Vector3 toPos;
		public float frac;
	}

	// // // // // // // // //

	private CharacterGroup currentCharacterGroup;
	
	private CharacterDropoff currentDropoff;

	private GameObject tutorialBits;
	
	/// <summary>
	/// Banner at the best-score distance. While this reference is non-null no second banner is
	/// spawned, so there is one per run.
	/// </summary>
	private GameObject plane;

	private bool wantSideCamera = false;
	
	/// <summary>
	/// Counts barges handed out by GetAndIncrementNumBarges. createSetup resets it.
	/// </summary>
	private int numBargesThisGame;

	/// <summary>
	/// Starting ramps up to the base speed over 0.5 s and then becomes Normal. The three reverse
	/// states ramp the backward speed up to 3, hold it, and ramp it back down over 0.5 s each.
	/// </summary>
	private enum e_bufferState {
		Starting,
		Normal,
		WaitingToReverse,
		StartingToReverse,
		Reversing,
		StoppingReversing
	}

	private e_bufferState bufferState;
	private float bufferStateAge;

	/// <summary>
	/// Ground blocking is set when a move past the track end fails. Object blocking follows
	/// numBufferCollisions and lasts 0.3 s after the last contact, tracked by
	/// lastBufferBlockedByObjectGameAge.
	/// </summary>
	private bool isBufferBlockedByGround = false;
	private bool isBufferBlockedByObject = false;
	private float lastBufferBlockedByObjectGameAge;

	/// <summary>
	/// Contact counter. Calls to AddBufferCollision and RemoveBufferCollision must come in pairs,
	/// because any positive value stops the buffer.
	/// </summary>
	private int numBufferCollisions;

	// // // // // // // // //

	private int currentAmbienceManager;

	// // // // // // // // //

	private int currentGroundType;
	
	/// <summary>
	/// Passenger pacing is cumulative. By track Z, about Z*targetCharactersPerZ characters should
	/// have spawned, and groups are allowed until the total catches up. Pickups use the same
	/// scheme.
	/// </summary>
	private int totalCharactersSpawned;
	private float targetCharactersPerZ;

	private int totalPickupsSpawned;
	private float targetPickupsPerZ;
	
	/// <summary>
	/// Z of the last drop-off station. A new one needs minDistanceBetweenDropoffStations from it,
	/// and that gap grows by 10 with every station.
	/// </summary>
	private float lastDropoffStationZ;
	
	private float minDistanceBetweenCharacterGroups;
	private float minDistanceBetweenDropoffStations;
	
	// // // // // // // // //
	
	private int tutorialCount;

	/// <summary>
	/// The trigger just hit and the last one shown. A trigger is only shown if its number is higher
	/// than the last one shown, so tutorial steps never repeat or go backward.
	/// </summary>
	private TutorialTrigger lastTutorialTrigger;
	private TutorialTrigger tutorialTriggered;
	private float tutorialTriggeredGameAge;

	// // // // // // // // //
	
	private List<PickupCharacterListEntry> pickupCharacterList;

	/// <summary>
	/// With lastPickupSoundNum, this chooses which pickup clip to play next.
	/// </summary>
	private float lastPickupGameAge;
	private int lastPickupSoundNum;

	private List<DropoffCharacterListEntry> dropoffCharacterList;

	private GameObject explosion;

	// // // // // // // // //

	public bool isRecordScreen;
	/// <summary>
	/// Set once per entry into Playing after the track end passes Z 12, so the start-of-run work in
	/// tutorialUpdate runs once per entry.
	/// </summary>
	private bool _isRunTime;

	// // // // // // // // //

	private bool tutorialFailed;
	private float tutorialFailAge;
	
	/// <summary>
	/// Phases are in degrees and advance by speed times game delta. Amount decays each frame, and X
	/// and Y have their own intensity.
	/// </summary>
	private Vector2 currentShakePhase;
	private Vector2 currentShakeSpeed;
	private Vector2 currentShakeIntensity;
	private float currentShakeAmount;

	// // // // // // // // //

	private GroundData.LightSettings sourceLightSettings;
	private GroundData.LightSettings targetLightSettings;
	private float lightSettingsFadeTime;

	// // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // //

	private void Awake () {

		groundList = gameObject.GetComponent<GroundList>();
		groundData = groundList.groundData;

		trackList = gameObject.GetComponent<TrackList>();

		train = gameObject.GetComponent<Train>();

		currentAmbienceManager = 0;

		followPos = Vector3.zero;
		followPos_velocity = Vector3.zero;
		followRot = 0f;
		followRot_velocity = 0f;

		velocity_ortho = Vector3.zero;
		rotVelocity_ortho = Vector3.zero;

		camDist = 8f;
		camDist_velocity = 0f;

		gameState = e_gameState.Uninitialised;
		gameStateAge = 0f;
		lastGameStateAge = 0f;
		exitAge = 0f;
		lastExitAge = 0f;

		SetNextStartGroundType(-1, false);

		uiAudioSource.ignoreListenerPause = true;		
	}
		
	// // // // // // // // //

	public void _Start () {

		fullScreenWidth = Screen.width;
		fullScreenHeight = Screen.height;
		
		levelLoadingInit();
		MissionsManager.Instance._Start();
		gameUI_loading._Start();
		gameUI_startScreen._Start();
		gameUI_tutorial._Start();
		if (gameUI_debugMenu != null) {
			gameUI_debugMenu._Start();
		}
		gameUI_groundTypesScreen._Start();
		gameUI_trainScreen._Start();
		gameUI_game._Start();
		gameUI_risers._Start();
		gameUI_pause._Start();
		gameUI_aboutToContinue._Start();
		gameUI_gameOverText._Start();
		gameUI_gameOverContinue._Start();
		gameUI_gameOverMission._Start();
		gameUI_giftPackage._Start();
		sencondComfirm._Start();
		gameUI_gameOverEnd._Start();
		gameUI_coinStore._Start();
		gameUI_freeGift._Start();
		gameUI_fruity._Start();
		gameUI_settings._Start();
		gameUI_store._Start();
		gameUI_language._Start();
		gameUI_credits._Start();
		gameUI_album._Start();
		gameUI_dialogManager._Start();
		
		gameui_mission._Start();
		gameUI_map._Start();
		gameUI_startOpen._Start();

		// Login is started from the init callback because it must come after a successful init.
		// Its result is ignored.
		TalkwebSdkCtrl.getInstance().talkWebSdkInit((bool ret)=>{
			if(ret){
				TalkwebSdkCtrl.getInstance().talkWebSdkLogin((bool ret1)=>{});

				SetGameState(e_gameState.Loading);
			}
		});
		setActiveCamera();

		HideWaitUI();

		// Invoke finds the method by its string name, so renaming TalkDataInit would silently stop
		// analytics setup.
		Invoke("TalkDataInit",2);
	}

	// // // // // // // // //

	void Update() {
	}
	
	void OnDestroy(){
		TalkingDataGA.OnEnd();
	}
	
	private void TalkDataInit(){
		TdInterface.init();
		TdInterface.CreateAccount();

	}

	private void TalkDataSetAccount(){
		TdInterface.CreateAccount();
	}
	
	public void ShowWaitUI(){
		waitUIObject.SetActive(true);
	}
	public void HideWaitUI(){
		waitUIObject.SetActive(false);
	}
	// // // // // // // // //

	public int GetAndIncrementNumBarges() {
		
		numBargesThisGame++;

		return numBargesThisGame-1;
		
	}

	// // // // // // // // //

	public void AddBufferCollision() {
		numBufferCollisions++;
	}

	public void RemoveBufferCollision() {
		numBufferCollisions--;
	}

	// // // // // // // // //

	private void setBufferState(e_bufferState newBufferState) {

		bufferState = newBufferState;
		bufferStateAge = 0f;

	}

	// // // // // // // // //

	private void chooseStartGroundType() {
		
		int toStartGroundType = -1;
		
		// Clamping keeps a queued index inside the ground type array. A queued start also resets
		// the tutorial failure flags, because a tutorial retry is queued this way.
		if (nextStartGroundType >= 0) {
			toStartGroundType = Mathf.Clamp(nextStartGroundType, 0, groundData.groundTypes.Length-1);
			isTutorial = nextTutorial;
			
			tutorialFailed = false;
			tutorialFailAge = 0f;
			
			nextStartGroundType = -1;
			nextTutorial = false;
		}
		else if (GameManager.GetInstance().forceStart) {
			toStartGroundType = Mathf.Clamp(GameManager.GetInstance().forceStartGroundType, 0, groundData.groundTypes.Length-1);

			isTutorial = false;

		}
		// New
		else if ((CLsaveData.GetInstance().totalTutorialCompletions <= 0) && (!CLsaveData.GetInstance().tutorialSkipped)) {
			toStartGroundType = 0;
			isTutorial = true;
		}
		else {
			// if they've unlocked more ground types since last game, use latest unlocked - they probably want to see the new stuff
			if (CLsaveData.GetInstance().lastGroundUnlockID >= 0) {
				
				// The loop runs to the end, so if several types share the unlock ID, the last one
				// wins.
				for (int i = 0; i < groundData.groundTypes.Length; i++) {	
					if (groundData.groundTypes[i].unlockID == CLsaveData.GetInstance().lastGroundUnlockID) {
						toStartGroundType = i;
					}
				}
			}

			// otherwise choose random unlocked + enabled ground type
			if (toStartGroundType < 0) {
				// Draws again until it hits a type that is both enabled and unlocked, so at least
				// one such type must exist for the loop to end.
				do {
					toStartGroundType = Random.Range(0, groundData.groundTypes.Length);
				} while (!groundData.groundTypes[toStartGroundType].enabled || !CLsaveData.GetInstance().IsUnlocked(groundData.groundTypes[toStartGroundType].unlockID));
			}

			isTutorial = false;
		}
		
		startGroundType = toStartGroundType;
		
		nextGroundTypeNum = startGroundType; // for init state
		currentGroundType = startGroundType;
		
		// Restarts the tutorialOrder cursor and clears trigger memory for the new run.
		tutorialCount = 0;
		tutorialReset();
	}

	// // // // // // // // //

	private void destroySetup() {

		groundList.Reset();
		trackList.Reset();
		gameObject.GetComponent<CharacterGroupsLookahead>().Reset();
		
		if (plane != null) {
			Destroy(plane);
			plane = null;
		}
		
		if (tutorialBits != null) {
			Destroy(tutorialBits);
			tutorialBits = null;
		}

		gameObject.GetComponent<GameUI3D>().ClearAllScores();

		// Destroy all character objects
		GameManager.GetInstance().characterTypes.Reset();
		currentCharacterGroup = null;
		currentDropoff = null;
		if (pickupCharacterList != null) {
			pickupCharacterList.Clear();
		}
		if (dropoffCharacterList != null) {
			dropoffCharacterList.Clear();
		}
	}
	/// <summary>
	/// Sets up the train under a given parent, for the station screen, and not on the play track.
	/// </summary>
	public void CreatStationTrain(Transform parent){
		train.SetCurrentTrain(CLsaveData.GetInstance().currentTrain);
		train.Reset(parent, -trackList.GetStartZ());

	}
	
	public void CreateStationTrainSteam(Vector3 pos,Transform parent,bool isCreate){
		train.stationSteamUpdate(pos, parent, isCreate);
	}
	/// <summary>
	/// Builds a fresh run. With 8 static pieces and a length of 40, startZ is -48, so the first
	/// loop lays 24 straight pieces, because startZ/-2 is 24, and one more straight piece follows.
	/// The buffer is then placed at the end of that track.
	/// </summary>
	private void createSetup() {

		destroySetup();
		
		GameManager.GetInstance().GetComponent<ScreenShot>().Reset();

		int numStaticTrackPieces = 8;
		float trackLength = 40f;
		float startZ = -trackLength - numStaticTrackPieces;
		
		trackList.SetStartPos(new Vector3(0f, 0f, startZ));

		for (int i = 0; i < startZ/-2f; i++) {
			trackList.AddTrackPrefab(prefab_track_straight_1);
		}
		for (int i = 0; i < 1; i++) {
			trackList.AddTrackPrefab(prefab_track_straight_1);
		}
		
		trackList.MoveBufferToEndOfTrack();

		// Buffer distance is measured from the track start, so 48 plus 2 places it at 50.
		trackList.ResetBufferDistance(-trackList.GetStartZ() + 2f);

		train.SetCurrentTrain(CLsaveData.GetInstance().currentTrain);
		train.Reset(-trackList.GetStartZ());
		trainDistanceToCollision = 99999f;
		
		trainTargetDistanceBehind_base = trainTargetDistanceBehind_initial;
		trainTargetDistanceBehind_base_lastDecreaseGameAge = 0f;
		trainTargetDistanceBehind_offset = 0f;
		trainTargetDistanceBehind_offsetTarget = 0f;
		trainTargetDistanceBehind_offsetTarget_velocity = 0f;
		trainTargetDistanceBehind_offsetTarget_lastChangeGameAge = 0f;
		
		if (explosion != null) {
			Destroy(explosion);
		}
		explosion = Instantiate(prefab_explosion, Vector3.zero, Quaternion.identity);
		explosion.transform.parent = dynamicObjectParent;
		
		wantSideCamera = false;
		
		noSteam = false;
		
		// Newer players get stations sooner and closer together. Later, the first wait is randomly
		// medium or long. Setting lastDropoffStationZ to first minus the gap lets the first
		// station spawn exactly at firstCharacterStartZ. For example, 60 - 80 = -20, and at Z 60
		// the gap is 80, which passes.
		float firstCharacterStartZ;
		if (CLsaveData.GetInstance().totalPassengersDroppedOff < 50) {
			firstCharacterStartZ = 60f;
			minDistanceBetweenDropoffStations = 80f;
		}
		else if ((CLsaveData.GetInstance().totalGamesPlayed < 30) || (UnityEngine.Random.value < 0.5f)) {
			firstCharacterStartZ = 100f;
			minDistanceBetweenDropoffStations = 140f;
		}
		else {
			firstCharacterStartZ = 160f;
			minDistanceBetweenDropoffStations = 200f;
		}
		
		lastDropoffStationZ = firstCharacterStartZ - minDistanceBetweenDropoffStations;

		totalCharactersSpawned = 0;
		// Early games always use the denser passenger and pickup rates. Later games get them only
		// by random chance.
		if ((CLsaveData.GetInstance().totalGamesPlayed < 10) || (UnityEngine.Random.value < 0.5f)) {
			targetCharactersPerZ = 0.15f;
		}
		else {
			targetCharactersPerZ = 0.075f;
		}
		totalPickupsSpawned = 0;
		if ((CLsaveData.GetInstance().totalGamesPlayed < 12) || (UnityEngine.Random.value < 0.333f)) {
			targetPickupsPerZ = 0.10f;
		}
		else {
			targetPickupsPerZ = 0.05f;
		}

		currentCharacterGroup = null;
		currentDropoff = null;
		
		distanceTravelledThisGame = 0;
		
		distanceReversedThisGame = 0f;
		
		moneyCollectedThisGame = 0;
		boxesCollectedThisGame = 0;

		passengersCollectedThisGame = 0;
		passengersDroppedOffThisGame = 0;
		passengersDisappointedThisGame = 0;
		
		numContinuesThisGame = 0;
		distanceTravelledAtContinue = 0;
		
		numBargesThisGame = 0;
		
		// create the starting ground
		int groundType = startGroundType;
		GroundTypeData groundTypeData = groundList.groundTypeData[groundType];
		Vector3 firstGroundPos;
		GameObject groundPrefab = groundList.AddGroundPrefabNum(groundType, groundTypeData.emptyPrefabNum, 0, startZ);
		for (int i = 1; i < startZ/-4f; i++) {
			firstGroundPos = groundList.GetNextGroundPos();
			groundPrefab = groundList.AddGroundPrefabNum(groundType, groundTypeData.emptyPrefabNum, firstGroundPos.x, firstGroundPos.z);
		}
	
		firstGroundPos = groundList.GetNextGroundPos();
		groundPrefab = groundList.AddGroundPrefabNum(groundType, groundTypeData.tutorialPrefabNum, firstGroundPos.x, firstGroundPos.z);
		while (groundPrefab.transform.position.z < 20f) {
			firstGroundPos = groundList.GetNextGroundPos();
			groundPrefab = groundList.AddGroundPrefabNum(groundType, groundTypeData.emptyPrefabNum, firstGroundPos.x, firstGroundPos.z);
		}
		
		// tutorial
		if (isTutorial) {
			tutorialBits = Instantiate(prefab_tutorial_bits);
			tutorialBits.transform.parent = dynamicObjectParent;
			tutorialBits.SetActive(true);
		}

		currentDirection = e_direction.Stop;
		wantDirection = e_direction.Stop;

		setBufferState(e_bufferState.Starting);
		isBufferBlockedByGround = false;
		isBufferBlockedByObject = false;
		lastBufferBlockedByObjectGameAge = -99999f;

		numBufferCollisions = 0;
		
		// The lists are made once and kept across runs. destroySetup only clears them.
		if(pickupCharacterList == null)
		pickupCharacterList = new List<PickupCharacterListEntry>(10);
		if(dropoffCharacterList == null)
		dropoffCharacterList = new List<DropoffCharacterListEntry>(10);
		
		startAmbienceForGroundType(groundType);

	}

	// // // // // // // // //

	private void tryToStartGame() {
		if (CLsaveData.GetInstance().currentTrain.GetFuelPercentage() <= 0 || CLsaveData.GetInstance().currentTrain.GetRepairPercentage() <= 0) {
			if (gameState != e_gameState.TrainScreen) {
				gameUI_startScreen.OnTrainScreenButtonPressed();
			}
		}
		else {

			if (isTutorial){
				GetComponent<CLanalytics>().RecordTutorialStart();			
			}else{
				GetComponent<CLanalytics>().RecordGameStart(groundData.groundTypes[startGroundType].editorLabel);
				AdsManager.Instance.SaveAdsGameStartCout();
			}
			Debug.LogError("--------------start game!-----------");
			SetGameState(e_gameState.Playing);
		}
	}

	// // // // // // // // //

	private void setWantDirection(e_direction _wantDirection) {
		if (isTutorial && tutorialFailed) {
			return;
		}
		
		if (gameUI_dialogManager.IsDialogVisible()) {
			return;
		}
		
		if (_wantDirection != wantDirection) {
			if (_wantDirection != currentDirection) {
				wantDirection = _wantDirection;
				uiAudioSource.PlayOneShot(changeDirectionSound);
			}
		}
	}
	
	// // // // // // // // //

	private void stopReversing() {
		train.SetTrainState(Train.e_trainState.StoppingReversing, 0f);
		setBufferState(e_bufferState.StoppingReversing);
		
		e_direction waitingForNextTrackDir = e_direction.Up;
		switch (trackList.GetTrackEndDirection()) {
			case 0: waitingForNextTrackDir = e_direction.Up; break;
			case 1: waitingForNextTrackDir = e_direction.Right; break;
			case 2: waitingForNextTrackDir = e_direction.Down; break;
			case 3: waitingForNextTrackDir = e_direction.Left; break;
		}
	
		currentDirection = waitingForNextTrackDir;
		wantDirection = waitingForNextTrackDir;
		Debug.Log("Set direction to " + (waitingForNextTrackDir));

		gameUI_game.HideGo();
		gameUI_game.ShowPause();
		gameUI_game.ShowControls();
	}

	// // // // // // // // //

	public bool gameStateAgeCrossedThreshold(float t) {
		return lastGameStateAge < t && gameStateAge >= t;
	}

	public bool exitAgeCrossedThreshold(float t) {
		return lastExitAge < t && exitAge >= t;
	}
	
	// // // // // // // // //

	private bool canLoadAnotherGroundType() {
		return groundList.GetNumLoadedGroundTypes() < 2;
	}

	// // // // // // // // //

	public float GetBufferAndBaseTrainSpeed() {
		
		if (isTutorial) {
			float startSpeed = 2f * scoreToSpeedTutorialInitial.ValueForInput(distanceTravelledThisGame);
			float endSpeed = 2f * scoreToSpeedTutorialFinal.ValueForInput(distanceTravelledThisGame);
			return CLutil.MapRange_clamp(CLsaveData.GetInstance().currentTutorialFails, 0f, 4f, startSpeed, endSpeed);
		}
		else {
			float startSpeed = 2f * scoreToSpeedInitial.ValueForInput(distanceTravelledThisGame);
			float endSpeed = 2f * scoreToSpeedFinal.ValueForInput(distanceTravelledThisGame);		

			float ret =  CLutil.MapRange_clamp(CLsaveData.GetInstance().totalGamesPlayed, 5f, 20f, startSpeed, endSpeed);

			if (numContinuesThisGame > 0) {
				ret *= scoreToSpeedMultiplierAfterContinue.ValueForInput(distanceTravelledThisGame - distanceTravelledAtContinue);
			}

			return ret;
		}
	}

	// // // // // // // // //

	public void _Update() {

		float deltaTime;
		if (gameState == e_gameState.AboutToContinue) {
			deltaTime = Mathf.Min(GameManager.GetInstance().GetUIDeltaTime(), 0.1f);
		}
		else {
			deltaTime = Mathf.Min(GameManager.GetInstance().GetGameDeltaTime(), 0.1f);
		}

		// Save the previous ages before advancing, for the threshold-crossing helpers.
		lastGameStateAge = gameStateAge;
		gameStateAge += deltaTime;
		
		lastExitAge = exitAge;
		if (currentStateIsExiting) {
			exitAge += GameManager.GetInstance().GetUIDeltaTime();
		}

		// Ground loading is ticked in every state, so ground requested during play keeps streaming
		// in through menus and pauses.
		groundList.TestTick();
		groundList.LoadingTick();

		switch (gameState) {
			case e_gameState.Loading:
				levelLoadingTick();
				gameUI_loading._Update(deltaTime);
				gameUI_tutorial.SkipState(false);
				break;
			case e_gameState.StartScreen:
				
				// The start screen snaps the camera with no smoothing, so it sits on the station
				// at once.
				setCameraPositions(false);
				setActiveCamera();
				
				tutorialUpdate();
				
				// The start-screen train bubble shows the first missing resource, fuel before
				// repair.
				if (CLsaveData.GetInstance().currentTrain.GetFuelPercentage() <= 0) {
					train.SetBubbleType(Train.e_bubbleType.Fuel);
				}
				else if (CLsaveData.GetInstance().currentTrain.GetRepairPercentage() <= 0) {
					train.SetBubbleType(Train.e_bubbleType.Repair);
				}
				else {
					train.SetBubbleType(Train.e_bubbleType.None);
				}

				gameUI_startScreen._Update(deltaTime);
				break;
			case e_gameState.DebugMenu:
				
			break;
			case e_gameState.GroundTypesScreen:

			break;
			case e_gameState.TrainScreen:

				break;

			case e_gameState.Playing:
				
				// The same as "not a failed tutorial". After a tutorial crash the world stops, and
				// only the camera and failure dialog update.
				if (!isTutorial || (isTutorial && !tutorialFailed)) {
				
					bufferStateAge += deltaTime;

					switch (bufferState) {
						
						case e_bufferState.WaitingToReverse:

							// handled below, by setting state for train
							
						break;

						// Backward speed ramps from 0 to 3 over 0.5 s, holds at 3, then ramps from
						// 3 to 0 over 0.5 s before returning to Starting. At 0.25 s into the first
						// ramp the speed is 1.5.
						case e_bufferState.StartingToReverse:
						case e_bufferState.Reversing:
						case e_bufferState.StoppingReversing:

							trackList.SetBufferAnimating(bufferState != e_bufferState.StoppingReversing);

							float reverseSpeed = 0f;
							if (bufferState == e_bufferState.StartingToReverse) {
								reverseSpeed = CLutil.MapRange_clamp(bufferStateAge, 0f, 0.5f, 0f, 3f);
								if (bufferStateAge >= 0.5f) {
									setBufferState(e_bufferState.Reversing);
								}
							}
							else if (bufferState == e_bufferState.Reversing) {
								reverseSpeed = 3f;
							}
							else if (bufferState == e_bufferState.StoppingReversing) {
								reverseSpeed = CLutil.MapRange_clamp(bufferStateAge, 0f, 0.5f, 3f, 0f);
								if (bufferStateAge >= 0.5f) {
									setBufferState(e_bufferState.Starting);
								}
							}

							// Uses the uncapped game delta, not deltaTime, so reversing is not
							// slowed by the 0.1 s cap.
							float reverseBufferDelta = reverseSpeed * GameManager.GetInstance().GetGameDeltaTime();
							trackList.MoveBufferBackward(reverseBufferDelta);
							
							distanceReversedThisGame += reverseBufferDelta/2f;

							break;

						case e_bufferState.Starting:
						case e_bufferState.Normal:

							// Tests whether the cell two units ahead in the current direction can
							// be reached and no track already starts at the halfway point. The
							// first output of GetTrackCoordsAndDirection is used as the X
							// coordinate here.
							bool canMakeMove = false;
							
							float tempBufFromZ;
							float tempBufToZ;
							int tempBufDir;
							
							trackList.GetTrackCoordsAndDirection(out tempBufFromZ, out tempBufToZ, out tempBufDir);
							
							switch (currentDirection) {
								
								case e_direction.Up:	canMakeMove = groundList.CanMoveFromGroundPosToGroundPos(tempBufFromZ, tempBufToZ, tempBufFromZ, tempBufToZ + 2f) && !trackList.DoesAnyTrackStartAtPosition(new Vector3(tempBufFromZ, 0f, tempBufToZ + 1f)); break;
								case e_direction.Down:	canMakeMove = groundList.CanMoveFromGroundPosToGroundPos(tempBufFromZ, tempBufToZ, tempBufFromZ, tempBufToZ - 2f) && !trackList.DoesAnyTrackStartAtPosition(new Vector3(tempBufFromZ, 0f, tempBufToZ - 1f)); break;
								case e_direction.Left:	canMakeMove = groundList.CanMoveFromGroundPosToGroundPos(tempBufFromZ, tempBufToZ, tempBufFromZ - 2f, tempBufToZ) && !trackList.DoesAnyTrackStartAtPosition(new Vector3(tempBufFromZ - 1f, 0f, tempBufToZ)); break;
								case e_direction.Right:	canMakeMove = groundList.CanMoveFromGroundPosToGroundPos(tempBufFromZ, tempBufToZ, tempBufFromZ + 2f, tempBufToZ) && !trackList.DoesAnyTrackStartAtPosition(new Vector3(tempBufFromZ + 1f, 0f, tempBufToZ)); break;

							}
							
							// When the straight move is open, the buffer may run up to 1 unit past
							// the end. Otherwise it stops at 0.5, which turnThreshold also reaches
							// by default.
							float maxDistPastEnd = canMakeMove ? 1f : 0.5f;			
							float baseSpeed = GetBufferAndBaseTrainSpeed();
							
							// Starting ramps the speed from 0 to base over 0.5 s. At 0.2 s with a
							// base of 4, the buffer moves at 1.6.
							if (bufferState == e_bufferState.Starting) {
								baseSpeed = CLutil.MapRange_clamp(bufferStateAge, 0f, 0.5f, 0f, baseSpeed);
								if (bufferStateAge >= 0.5f) {
									setBufferState(e_bufferState.Normal);
								}
							}

							// Blocked state from the start of this frame, used to detect the
							// moment the buffer first becomes blocked.
							bool oldBufferBlocked = (isBufferBlockedByGround || isBufferBlockedByObject);

							// Contacts renew a 0.3 s hold, so brief gaps between overlapping
							// contacts do not let the buffer twitch forward.
							if (numBufferCollisions > 0) {
								lastBufferBlockedByObjectGameAge = gameAge;
							}
							isBufferBlockedByObject = (numBufferCollisions > 0) || (gameAge < lastBufferBlockedByObjectGameAge + 0.3f);
							
							float distanceMovedThisFrame = 0f;
							if (!isBufferBlockedByObject) {
								
								float moveDelta = GameManager.GetInstance().GetGameDeltaTime() * baseSpeed;
								// MoveBufferForward returns the distance actually moved. The
								// remainder is applied to the new piece after a successful move,
								// so no speed is lost at piece joins.
								distanceMovedThisFrame = trackList.MoveBufferForward(moveDelta, maxDistPastEnd);
								float leftoverMoveDelta = moveDelta - distanceMovedThisFrame;
							
								if (trackList.HasBufferPassedEnd()) {
									float distancePastEnd = trackList.GetBufferDistancePastEnd();
									bool haveMadeMove = false;							
	
									// first, can we make the move indicated directly below the buffer (that is, directly in the direction the buffer was moving at the end of the track)
									if (distancePastEnd >= turnThreshold) {

										// get current track length, so after we make the move we can compare the lengths and see if the move was made
										int oldNumTracks = trackList.GetNumTrackSegments();

										switch (currentDirection) {
											case e_direction.Up:	moveUp(); break;
											case e_direction.Down:	moveDown(); break;
											case e_direction.Left:	moveLeft(); break;
											case e_direction.Right:	moveRight(); break;
										}

										// if the length of the track has changed, we made the move, otherwise we didn't: in that case we are blocked by ground or by object
										if (trackList.GetNumTrackSegments() == oldNumTracks) {
											isBufferBlockedByGround = true;
										}
										else {
											haveMadeMove = true;
											if (leftoverMoveDelta > 0f)
											trackList.MoveBufferForward(leftoverMoveDelta, maxDistPastEnd); // move the buffer a bit with the track it just moved to
											isBufferBlockedByGround = false;
										}
									}
									else if (distancePastEnd >= maxDistPastEnd) {
										isBufferBlockedByGround = true;
									}
									
									// then, can we make the move indicated by the player
									if (wantDirection != currentDirection && !haveMadeMove) {
									
										int oldNumTracks = trackList.GetNumTrackSegments();

										switch (wantDirection) {
											case e_direction.Up:	moveUp(); break;
											case e_direction.Down:	moveDown(); break;
											case e_direction.Left:	moveLeft(); break;
											case e_direction.Right:	moveRight(); break;
										}

										if (trackList.GetNumTrackSegments() > oldNumTracks) {
											currentDirection = wantDirection;
										}

										isBufferBlockedByGround = false;
									}
								}
							}
	
							// Every few seconds the random target jumps to the opposite side of
							// the band. With a range of 4, a target above 2 moves into 0–1.4, and
							// any other target moves into 2.6–4.
							if (gameAge >= trainTargetDistanceBehind_offsetTarget_lastChangeGameAge + trainTargetDistanceBehind_timeBetweenRandomChanges) {
								if (trainTargetDistanceBehind_offsetTarget > trainTargetDistanceBehind_randomRange/2f) {
									trainTargetDistanceBehind_offsetTarget = UnityEngine.Random.Range(0f, 0.35f) * trainTargetDistanceBehind_randomRange;
								}
								else {
									trainTargetDistanceBehind_offsetTarget = UnityEngine.Random.Range(0.65f, 1f) * trainTargetDistanceBehind_randomRange;
								}
								trainTargetDistanceBehind_offsetTarget_lastChangeGameAge = gameAge;
							}
							// SmoothDamp without a delta argument uses Time.deltaTime, and its 2 s
							// smoothing lets the gap drift toward the target instead of jumping.
							trainTargetDistanceBehind_offset = Mathf.SmoothDamp(trainTargetDistanceBehind_offset, trainTargetDistanceBehind_offsetTarget, ref trainTargetDistanceBehind_offsetTarget_velocity, 2f);
							
							
							bool newBufferBlocked = (isBufferBlockedByGround || isBufferBlockedByObject);
							bool trainCrashed = (train.trainState == Train.e_trainState.Crashed);
							
							trackList.SetBufferAnimating(!newBufferBlocked && !trainCrashed && distanceMovedThisFrame > 0f);
	
							// On the first blocked frame it plays the bump sound and shakes the
							// camera. If the train front is within the pickup range plus offset
							// plus 1 (for a Normal train) or within the dropoff range, the base
							// gap shrinks by decreaseOnCollision, but never below the
							// trainTargetDistanceBehind floor. For example, base 8, decrease 2 and
							// floor 5 give 6.
							if (!oldBufferBlocked && newBufferBlocked) {
								uiAudioSource.PlayOneShot(bufferBlockedSound);
								addCameraShake(0.5f);
								
								float targetDist = trainTargetDistanceBehind.ValueForInput(distanceTravelledThisGame);

								if (train.GetFrontDistanceFromBuffer() <= trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame) + trainTargetDistanceBehind_offset + 1f && train.trainState == Train.e_trainState.Normal) {
									trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - trainTargetDistanceBehind_decreaseOnCollision.ValueForInput(distanceTravelledThisGame), targetDist);
									trainTargetDistanceBehind_base_lastDecreaseGameAge = gameAge;
								}
								else if (train.GetFrontDistanceFromBuffer() <= trainTargetDistanceBehind_maxDropoff.ValueForInput(distanceTravelledThisGame) + trainTargetDistanceBehind_offset + 1f) {
									trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - trainTargetDistanceBehind_decreaseOnCollision.ValueForInput(distanceTravelledThisGame), targetDist);
									trainTargetDistanceBehind_base_lastDecreaseGameAge = gameAge;
								}
							}
							else if (trainTargetDistanceBehind_base < trainTargetDistanceBehind_initial) { // train has decreased
								// Growth starts only after the delay from the last shrink, at
								// increasePerSec, and stops at the initial value.
								if (gameAge >= trainTargetDistanceBehind_base_lastDecreaseGameAge + trainTargetDistanceBehind_timeBeforeIncrease.ValueForInput(distanceTravelledThisGame)) {
									float inc = trainTargetDistanceBehind_increasePerSec * deltaTime;
									trainTargetDistanceBehind_base = Mathf.Min(trainTargetDistanceBehind_base + inc, trainTargetDistanceBehind_initial);
								}
							}
							else if (trainTargetDistanceBehind_base > trainTargetDistanceBehind_initial) { // train has increased
								// Above the initial value the gap shrinks back after
								// trainTargetDistanceBehind_timeBeforeDecrease. It shrinks faster
								// while the base is beyond the pickup cap and stops at the initial
								// value.
								if (gameAge >= trainTargetDistanceBehind_base_lastDecreaseGameAge + trainTargetDistanceBehind_timeBeforeDecrease) {
									if (trainTargetDistanceBehind_base <= trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame)) { // ie can pick up characters
										float dec = trainTargetDistanceBehind_decreasePerSec_normal * deltaTime;
										trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - dec, trainTargetDistanceBehind_initial);
									}
									else {
										float dec = trainTargetDistanceBehind_decreasePerSec_far * deltaTime;
										trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - dec, trainTargetDistanceBehind_initial);
									}
								}
							}
							break;
					}

					trackList.SetTrackEndPos();
					Train.e_trainState oldTrainState = train.trainState;
					
					// gameAge advances after the buffer logic, so the timers above compare against
					// the age from the start of this frame.
					gameAge += deltaTime;
					
					CLsaveData.GetInstance().IncrementTotalGameTime(deltaTime);
					
					float minZ = trackList.GetTrackEndZ();
					// The train waits at the station until the track end reaches Z 13, or Z 1 with
					// fastStart. Once the train front has passed Z 0.1 it keeps updating.
					float waitToMoveZ = GameManager.GetInstance().fastStart ? 1f : 13f;
					if ((minZ >= waitToMoveZ) || (train.GetFrontZ() > 0.1f)) {
						
						// While reversing, the distance from the start falls. For a crash at 100
						// with the defaults, Min is 92 and Max is 60. At 92 a waiting buffer
						// starts reversing and Go appears. At 60 reversing stops. The bar reads 0
						// at 92, 0.5 at 76 and 1 at 60.
						if (train.trainState == Train.e_trainState.Reversing) {
							gameUI_game.SetReversePercentage(CLutil.MapRange_clamp(train.GetFrontDistanceFromStart(), trainReverseTargetDistanceMax, trainReverseTargetDistanceMin, 1f, 0f));
							
							if (train.GetFrontDistanceFromStart() <= trainReverseTargetDistanceMax) {
								if (bufferState != e_bufferState.StoppingReversing) {
									stopReversing();
								}
							}
							else if (train.GetFrontDistanceFromStart() <= trainReverseTargetDistanceMin) {
								if (bufferState == e_bufferState.WaitingToReverse) {
									setBufferState(e_bufferState.StartingToReverse);
									gameUI_game.ShowGo();
									gameUI_game.HidePause();
								}
							}
						}

						// update train after buffer...
						train._Update(deltaTime);
						
						// trim lookaheads after any sections where the train can no longer collide with the group
						gameObject.GetComponent<CharacterGroupsLookahead>().RemoveAllCharacterGroupsBeforeTrackSection(train.GetFrontTrackSegmentNum());
					}
					
					Vector3 bufferPos = trackList.GetBufferPos();
					float bufferPosZ = bufferPos.z;

					int oldDistanceTravelled = distanceTravelledThisGame;
					
					// Max keeps the score from falling during reversal. For example, buffer Z 37.4
					// gives 18.7, which becomes 18.
					distanceTravelledThisGame = (int)Mathf.Max(distanceTravelledThisGame, bufferPosZ/2);
					
					MissionsManager.Instance.MissionGather(MissionsData.MissionsType.DistanceNum, distanceTravelledThisGame);
										
					if (distanceTravelledThisGame > oldDistanceTravelled) {
						int oldBestScore = CLsaveData.GetInstance().bestScore;
						// The high-score sound plays only on the frame the score first passes the
						// best score, and only for runs past 20.
						if (oldDistanceTravelled <= oldBestScore && distanceTravelledThisGame > oldBestScore && distanceTravelledThisGame > 20) {
							uiAudioSource.PlayOneShot(newHighScoreSound);
						}
						
						gameUI_game.SetDistanceText();

						gameObject.GetComponent<GameUI3D>().HandleCurrentScoreIncrease(oldDistanceTravelled, distanceTravelledThisGame);

						// change ground types in game
						float lookupZ = distanceTravelledThisGame*2 + 14f;
						int groundTypeNum = groundList.GetGroundTypeAtZ(lookupZ);
					
						if (groundTypeNum < 10 && groundTypeNum != currentGroundType) {
							lightingSwitchToGroundType(groundTypeNum);
							uiAudioSource.PlayOneShot(newGroundTypeSound);
							
							currentGroundType = groundTypeNum;
							
							MissionsManager.Instance.MissionGather(MissionsData.MissionsType.GroundNum,1);
						}
					}
					
					setCameraPositions(true);
					setActiveCamera();
					
					// add ground ahead, or remove track and ground behind
					
					float trackEndZ = trackList.GetTrackEndZ();
					Vector3 endNextGroundPos = groundList.GetNextGroundPos();
					// If the track end is within 40 units of where the next ground piece goes, one
					// piece is added. Otherwise old track and ground are trimmed. At most one of
					// the two happens per frame.
					if (trackEndZ > (endNextGroundPos.z - 40)) {

						// Halving a Z coordinate gives score units. A ground position at Z 84
						// covers scores from 42.
						int lookupZ = (int)endNextGroundPos.z >> 1;
						int nextPrefabNum = -1;

					 	if (isTutorial && tutorialCount<tutorialOrder.Length)
					 	{
						 	nextPrefabNum = tutorialOrder[tutorialCount++];
						}
						else
						{
						 	nextPrefabNum = groundList.ChooseRandomGroundPrefabNum(endNextGroundPos.z);
						 }


						// The prefab number packs the ground type in the thousands and the prefab
						// number within the type in the rest.
						int addGroundType = nextPrefabNum / 1000;
						int addGroundPrefabNum = nextPrefabNum % 1000;
						
						groundList.AddGroundPrefabNum(addGroundType, addGroundPrefabNum, endNextGroundPos.x, endNextGroundPos.z);
					
						// Scores are placed over the span this piece covers, from its start score
						// to one below the next piece's start score.
						int endZ = (int)(groundList.GetNextGroundPos().z) >> 1;
						
						// scores are only added outside the tutorial
						if (!isTutorial) {
							
							if (GameManager.GetInstance().showFakeFriendsScores) {
								gameObject.GetComponent<GameUI3D>().AddTestScores(lookupZ, endZ-1);
							}
							else {							
								gameObject.GetComponent<GameUI3D>().AddFriendsScores(lookupZ, endZ-1);
							}
						}

						// Once ground of the requested type is actually placed and only one type
						// is loaded, the next type is picked at random from the other enabled and
						// unlocked types. With only the current type unlocked, nothing changes.
						if ((nextGroundTypeNum == addGroundType) && canLoadAnotherGroundType()) {
					
							List<int> validGroundTypes = new List<int>(groundData.groundTypes.Length);

							for (int i = 0; i < groundData.groundTypes.Length; i++) {
								if (groundData.groundTypes[i].enabled) {
									if (CLsaveData.GetInstance().IsUnlocked(groundData.groundTypes[i].unlockID)) {
										validGroundTypes.Add(i);
									}
								}
							}
							
							if (validGroundTypes.Count > 1) {
								validGroundTypes.Remove(addGroundType);
								nextGroundTypeNum = validGroundTypes[UnityEngine.Random.Range(0, validGroundTypes.Count)];
							
								Debug.Log("Chose next ground type " + nextGroundTypeNum + " from " + validGroundTypes.Count + " unlocked (excluding current)");
					
								groundList.SetGroundTypeRequired(nextGroundTypeNum);
							}
							else {
								Debug.Log("Can't choose next ground type because no others unlocked yet");
							}
						}
						
					}
					else {			
						// Keeps 30 units plus reverseMaxDistance behind the lesser of the last
						// funnel before the track end and the train front. For example, a funnel
						// at 200, a train at 180 and the default 40 remove everything before Z
						// 110.
						float removeGroundBeforeZ = groundList.GetLastFunnelZBefore(trackEndZ);
						float trainFrontZ = train.GetFrontZ();
					
						trackList.RemoveTrackBeforeZ(Mathf.Min(removeGroundBeforeZ, trainFrontZ) - 30f - reverseMaxDistance);
						groundList.RemoveGroundBeforeZ(Mathf.Min(removeGroundBeforeZ, trainFrontZ) - 30f - reverseMaxDistance);
					}
					
					// Edge detection at 20 units shows AboutToCrash when the collision distance
					// comes into range and AvertedCrash when it leaves.
					float prevDistToCollision = trainDistanceToCollision;
					trainDistanceToCollision = train.GetLookaheadCollisionDistanceFromTrain();
					if (prevDistToCollision > 20 && trainDistanceToCollision <= 20) {
						train.SetBubbleType(Train.e_bubbleType.AboutToCrash);
					}
					else if (prevDistToCollision <= 20 && trainDistanceToCollision > 20) {
						train.SetBubbleType(Train.e_bubbleType.AvertedCrash);
					}
					
					// The Full bubble shows when no seats are left and the next waiting group is
					// within 3 track segments, unless the crash warning is showing.
					if (train.GetBubbleType() != Train.e_bubbleType.AboutToCrash) {
						if (train.GetNumSpaces() == 0 && gameObject.GetComponent<CharacterGroupsLookahead>().GetFirstCharacterGroupTrackSectionNum() < train.GetFrontTrackSegmentNum() + 3) {
							if (train.GetBubbleType() != Train.e_bubbleType.Full) {
								train.SetBubbleType (Train.e_bubbleType.Full);
							}
						}
						else if (train.GetBubbleType() == Train.e_bubbleType.Full) {
							train.SetBubbleType (Train.e_bubbleType.None);
						}
					}

					// temp - set + check debug
					if (trainDistanceDebugEnabled) {
						trainDistanceDebugUI.SetActive(true);
						float debug_targetDist = trainTargetDistanceBehind.ValueForInput(distanceTravelledThisGame);
						float debug_initialDist = trainTargetDistanceBehind_initial;
						float debug_maxPickup = trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame);
						float debug_current = GetTrainTargetDistanceBehind();
						float debug_actual = train.GetFrontDistanceFromBuffer();
							
						// The bar's scale covers at least 4 past the pickup cap, or the current
						// target if that is larger, so every marker stays on the bar.
						float debug_max = Mathf.Max(debug_maxPickup + 4, debug_current);
						
						float debug_frac = CLutil.MapRange_clamp(debug_targetDist, 0f, debug_max, 0f, 1f);
						RectTransform rt = trainDistanceDebug_min.GetComponent<RectTransform>();
						Vector2 anchor = rt.anchorMin;
						anchor.x = debug_frac; rt.anchorMin = anchor;
						anchor = rt.anchorMax; anchor.x = debug_frac; rt.anchorMax = anchor;
						
						debug_frac = CLutil.MapRange_clamp(debug_initialDist, 0f, debug_max, 0f, 1f);
						rt = trainDistanceDebug_mid.GetComponent<RectTransform>();
						anchor = rt.anchorMin;
						anchor.x = debug_frac; rt.anchorMin = anchor;
						anchor = rt.anchorMax; anchor.x = debug_frac; rt.anchorMax = anchor;
						
						debug_frac = CLutil.MapRange_clamp(debug_maxPickup, 0f, debug_max, 0f, 1f);
						rt = trainDistanceDebug_max.GetComponent<RectTransform>();
						anchor = rt.anchorMin;
						anchor.x = debug_frac; rt.anchorMin = anchor;
						anchor = rt.anchorMax; anchor.x = debug_frac; rt.anchorMax = anchor;
						
						debug_frac = CLutil.MapRange_clamp(debug_current, 0f, debug_max, 0f, 1f);
						rt = trainDistanceDebug_trainTarget.GetComponent<RectTransform>();
						anchor = rt.anchorMin;
						anchor.x = debug_frac; rt.anchorMin = anchor;
						anchor = rt.anchorMax; anchor.x = debug_frac; rt.anchorMax = anchor;
						
						debug_frac = CLutil.MapRange_clamp(debug_actual, 0f, debug_max, 0f, 1f);
						rt = trainDistanceDebug_trainActual.GetComponent<RectTransform>();
						anchor = rt.anchorMin;
						anchor.x = debug_frac; rt.anchorMin = anchor;
						anchor = rt.anchorMax; anchor.x = debug_frac; rt.anchorMax = anchor;
					}					

					updateCharacterPickups();
					updateCharacterDropoffs();
					
					lightingUpdate();
					
					// Catches a train that went into Crashed during this frame's train update,
					// which is treated as hitting the buffer.
					if (oldTrainState != Train.e_trainState.Crashed && train.trainState == Train.e_trainState.Crashed) {
						handleTrainCrash(e_gameEndReason.HitBuffer);
					}
				
				}
				else if (isTutorial) {
					setCameraPositions(true);
					setActiveCamera();

					if (tutorialFailed) {
						float oldTutorialFailAge = tutorialFailAge;
						tutorialFailAge += GameManager.GetInstance().GetUIDeltaTime();
						if (oldTutorialFailAge < 1f && tutorialFailAge >= 1f) {
							CLsaveData saveData = CLsaveData.GetInstance();
							if (saveData.totalTutorialCompletions <= 0) {
								if (saveData.tutorialSkipped == false) {
									saveData.RecordTutorialFail();
									saveData.Save();
								}
							}
							
							if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
							gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialFailed"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialFailed, true);
						}
					}
				}

				break;

			case e_gameState.Paused:
				break;
			case e_gameState.AboutToContinue:
				
				gameUI_aboutToContinue._Update(deltaTime);
				
			break;
	
			case e_gameState.GameOver_Continue:
			
				setCameraPositions(true);
				setActiveCamera();
				
				gameUI_gameOverContinue._Update(deltaTime);
				
			break;
	
			case e_gameState.GameOver_Missions:
				setCameraPositions(true);
				setActiveCamera();

				gameUI_gameOverMission._Update(deltaTime);
				
			break;

			case e_gameState.GameOver_End:
		
				setCameraPositions(true);
				setActiveCamera();

				gameUI_gameOverEnd._Update(deltaTime);

			break;

			case e_gameState.FreeGift:

			break;

			case e_gameState.Fruity:

			break;

			case e_gameState.Settings:

				gameUI_settings._Update();

			break;
			case e_gameState.Missions:
			
				gameui_mission._Update();
			
			break;
			case e_gameState.StartOpen:
			
				gameUI_startOpen._Update();
			
			break;

			case e_gameState.Map:
			
				gameUI_map._Update();
			
			break;

			case e_gameState.Store:

				gameUI_store._Update();

			break;

			case e_gameState.Language:

			break;

			case e_gameState.Credits:

			break;

			case e_gameState.Album:

				gameUI_album._Update();

			break;

			case e_gameState.GiftPackage:
			break;

			case e_gameState.Uninitialised:
			default:
				Debug.LogError("This shouldn't happen");
			break;
		}

		// Runs in every state, after the state's own work, so hints and trigger dialogs follow
		// this frame's state.
		tutorialUpdate();

		gameUI_game.SetMoneyText();
	}

	/// <summary>
	/// Applies the state queued by SetNextGameState. States not in the list, such as Paused or
	/// AboutToContinue, only log an error and leave the state as it is.
	/// </summary>
	public void SwitchToNextState() {
		switch (nextGameState) {
			case e_gameState.Loading:
			case e_gameState.StartScreen:
			case e_gameState.Playing:
			case e_gameState.GameOver_End:
			case e_gameState.FreeGift:
			case e_gameState.Fruity:
			case e_gameState.Settings:
			case e_gameState.Store:
			case e_gameState.Language:
			case e_gameState.Credits:
			case e_gameState.Album:
			case e_gameState.Missions:
			case e_gameState.GameOver_Missions:
				SetGameState(nextGameState);
			break;

			case e_gameState.Uninitialised:
			default:
				Debug.LogError("This shouldn't happen");
			break;
		}
	}

	// // // // // // // // //
	
	public void PlayDefaultButtonSound() {
		uiAudioSource.PlayOneShot(defaultButtonSound);
	}

	// // // // // // // // //
	
	public void PlaySound(AudioClip clip) {
		uiAudioSource.PlayOneShot(clip);
	}
	
	// // // // // // // // //

	public void SetNextGameState (e_gameState _nextGameState) {
		if (_nextGameState != gameState) {
			nextGameState = _nextGameState;
			currentStateIsExiting = true;
			exitAge = 0f;
		}
	}

	// // // // // // // // //

	public void SetGameState (e_gameState newGameState) {
		
		e_gameState oldGameState = gameState;

		gameState = newGameState;
		gameStateAge = 0f;
		currentStateIsExiting = false;

		switch (oldGameState) {
			case e_gameState.Uninitialised:
			break;
			case e_gameState.Loading:
				gameUI_loading.Hide();
			break;
			case e_gameState.StartScreen:
				gameUI_startScreen.Hide();
			break;
			case e_gameState.DebugMenu:
				if (gameUI_debugMenu != null) {
					gameUI_debugMenu.Hide();
				}
			break;
			case e_gameState.GroundTypesScreen:
				gameUI_groundTypesScreen.Hide();
			break;
			case e_gameState.TrainScreen:
				gameUI_trainScreen.Hide();
			break;
			case e_gameState.Playing:
				gameUI_game.HideControls();
			break;
			case e_gameState.Paused:
			break;
			case e_gameState.AboutToContinue:
				gameUI_aboutToContinue.Hide();
			break;
			case e_gameState.GameOver_Missions:
				gameUI_gameOverMission.Hide();
			break;
			case e_gameState.GameOver_Continue:
			case e_gameState.GameOver_End:
			break;
			case e_gameState.FreeGift:
				gameUI_freeGift.Hide();
			break;
			case e_gameState.Fruity:
				gameUI_fruity.Hide();
			break;
			case e_gameState.Settings:
				gameUI_settings.Hide();
			break;
			case e_gameState.Missions:
				gameui_mission.Hide();
			break;
			case e_gameState.Store:
				gameUI_store.Hide();
			break;
			case e_gameState.Language:
				gameUI_language.Hide();
			break;
			case e_gameState.Credits:
				gameUI_credits.Hide();
			break;
			case e_gameState.Album:
				gameUI_game.ShowDistance();
				gameUI_game.ShowBestDistance();
				gameUI_album.Hide();
			break;
		}

		switch (gameState) {
			case e_gameState.Loading:
				levelLoadingStart();
				gameUI_loading.Show();
				gameUI_game.HideMoney();
			break;
			
			case e_gameState.StartScreen:
				// A new run can show the game-over text again.
				gameOverHaveSeenGameOverText = false;
				gameUI_gameOverEnd.OnNewGame();
				gameUI_game.SetDistanceText();
				gameUI_game.HideDistance();
				gameUI_game.HideBestDistance();
				gameUI_startScreen.Show();
				
				KTPlayManager.Instance.Init();
				
				CLsaveData.GetInstance().SetupSales();

				if (CLsaveData.GetInstance().ShouldShowStartScreenButtons()) {
					if (!CLsaveData.GetInstance().haveRegisteredForNotifications) {
						GetComponent<CLnotificationsManager>().RegisterForNotifications();
					}
				}
				GetComponent<CLnotificationsManager>().SetNotifications();
				
				startOfGame_TotalDifferentPassengersDroppedOff25 = CLsaveData.GetInstance().GetAchievementCurrentValue(AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff25);
				startOfGame_TotalDifferentPassengersDroppedOff50 = CLsaveData.GetInstance().GetAchievementCurrentValue(AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff50);
				
				lastMoveTime = Time.time;
				
				gameUI_game.ShowMoney(true);
			break;
			
			case e_gameState.DebugMenu:
				if (gameUI_debugMenu != null) {
					gameUI_debugMenu.Show();
				}
				gameUI_game.ShowMoney(false);
			break;

			case e_gameState.GroundTypesScreen:
				gameUI_groundTypesScreen.Show();
				gameUI_game.ShowMoney(true);
			break;
			case e_gameState.TrainScreen:
				gameUI_trainScreen.Show();
				gameUI_game.ShowMoney(true);
			break;

			case e_gameState.Playing:
				// The run clock and money display reset only for a fresh start from the start
				// screen. Resuming from a pause or continue keeps them.
				if (oldGameState == e_gameState.StartScreen) {
					gameAge = 0f;
					lastMoveTime = Time.time;
					gameUI_game.ResetMoneyText();
				}
				
				gameUI_risers.Show();
				gameUI_game.ShowDistance();
				gameUI_game.HideBestDistance();
				gameUI_game.SetPassengersText();
				gameUI_game.ShowPassengers();
				gameUI_game.ShowMoney(false);
				
				GameManager.GetInstance().Audio_SetGamePaused(false);
				MissionsManager.Instance.OnRefreshData();
				// Re-arms the start-of-run work in tutorialUpdate, which runs once the track end
				// passes Z 12.
				_isRunTime = false;
				
				// Controls come back here only from the start screen or the resume countdown.
				// After a continue, stopReversing shows them.
				if (oldGameState == e_gameState.StartScreen || oldGameState == e_gameState.AboutToContinue) {
					gameUI_game.ShowControls();
				}
				break;

			case e_gameState.Paused:
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.AboutToContinue:
			
				gameUI_aboutToContinue.Show();
				gameUI_game.ShowMoney(false);
			
			break;
	
			case e_gameState.GameOver_Continue:
			
				gameUI_risers.Hide();
				gameUI_game.HidePassengers();
				gameUI_game.HidePause();
				gameUI_game.ShowBestDistance();
				
				gameUI_gameOverContinue.Show();
				gameUI_game.ShowMoney(true);
				
				CLsaveData.GetInstance().SetupSales();
				
				GetComponent<CLnotificationsManager>().SetNotifications();
				
				GameManager.GetInstance().Audio_SetGamePaused(false);
				break;
	
			case e_gameState.GameOver_Missions:

				gameUI_risers.Hide();
				gameUI_game.HidePassengers();
				gameUI_game.HidePause();
				gameUI_game.HideBestDistance();
				
				gameUI_gameOverMission.Show();
				gameUI_game.ShowMoney(false);
				
				CLsaveData.GetInstance().SetupSales();
				
				GetComponent<CLnotificationsManager>().SetNotifications();
				
				GameManager.GetInstance().Audio_SetGamePaused(false);
				
			break;

			case e_gameState.GameOver_End:

				gameUI_risers.Hide();
				gameUI_game.HidePassengers();
				gameUI_game.HidePause();
				gameUI_game.ShowBestDistance();
				
				gameUI_gameOverEnd.Show();
				gameUI_game.ShowMoney(false);
				
				MissionsManager.Instance.OnGameOver();
				MissionsManager.Instance.MapMissionsGather();
				
				if(gameUI_game.recordToggle.isOn){
					ReplayManager.StopRecording();
				}
				
				CLsaveData.GetInstance().SetupSales();
				
				GetComponent<CLnotificationsManager>().SetNotifications();
				
				GameManager.GetInstance().Audio_SetGamePaused(false);
			break;

			case e_gameState.FreeGift:
				
				gameUI_freeGift.Show();
				gameUI_game.ShowMoney(false);
			break;

			case e_gameState.Fruity:
				
				gameUI_fruity.Show();
				gameUI_game.ShowMoney(false);
			break;
			case e_gameState.StartOpen:
			
				gameUI_startOpen.Show();
				gameUI_game.ShowMoney(false);
			
			break;
			case e_gameState.Map:
				gameUI_map.show();
				gameUI_game.ShowMoney(true);
				
				break;
			case e_gameState.Settings:

				gameUI_settings.Show();
				gameUI_game.ShowMoney(false);
			break;
			case e_gameState.Missions:

				gameui_mission.Show();
				gameUI_game.ShowMoney(true);
			break;
			case e_gameState.Store:

				gameUI_store.Show(0);
				gameUI_game.ShowMoney(false);
			break;

			case e_gameState.Language:
			
				gameUI_language.Show();
				gameUI_game.ShowMoney(false);
			
			break;

			case e_gameState.Credits:

				gameUI_credits.Show();
				gameUI_game.ShowMoney(false);
			break;

			case e_gameState.Album:
				gameUI_game.HideDistance();
				gameUI_game.HideBestDistance();
				gameUI_game.HideMoney();
				gameUI_album.Show();
			break;

			case e_gameState.GiftPackage:

			break;

			case e_gameState.Uninitialised:
			default:
				Debug.LogError("This shouldn't happen");
			break;
		}
		
		// Game audio pauses when play is paused and resumes when the countdown hands back to play.
		if (oldGameState == e_gameState.Playing && gameState == e_gameState.Paused) {
			GameManager.GetInstance().Audio_SetGamePaused(true);
		}
		else if (oldGameState == e_gameState.AboutToContinue && gameState == e_gameState.Playing) {
			GameManager.GetInstance().Audio_SetGamePaused(false);
		}

		Time.timeScale = (gameState == e_gameState.Paused || gameState == e_gameState.AboutToContinue) ? 0f : 1f;
	}

	// // // // // // // // //

	private void tutorialUpdate() {
		
		int newState = 0;
		if (gameState == e_gameState.Playing && isTutorial && tutorialFailed) {
			newState = 0;
		}
		else if (gameState == e_gameState.StartScreen || gameState == e_gameState.Playing) {
			CLsaveData saveData = CLsaveData.GetInstance();

			float timeSinceLastMove = Time.time - lastMoveTime;

			Vector3 trackEndPos;
			float trackEndRot;
			trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);
			
			// Past Z 10 the tutorial overlay is skipped, except during an unfailed tutorial.
			if (trackEndPos.z > 10f) {
				gameUI_tutorial.SkipState(isTutorial && !tutorialFailed);
			}

			if (trackEndPos.z > 12f)
			{
				if(_isRunTime == false){

					// The start animation flag is cleared once, and screen recording starts if the
					// record toggle is on.
					if(gameUI_game.animator.GetBool("starPlay")){
						gameUI_game.animator.SetBool("starPlay",false);
						if (gameUI_game.recordToggle.isOn) {
							isRecordScreen = true;
							ReplayManager.StartRecording();
						}
					}
					if (bufferState == e_bufferState.WaitingToReverse){
						gameUI_game.SetPauseState(true);
					}
					else if (isTutorial){
						gameUI_game.SetPauseState(false);
					}else{

						// In normal runs the pause button is enabled after a 2-second wait. In the
						// tutorial it is enabled at once, and while waiting to reverse it stays
						// paused.
						StartCoroutine(pTween.Wait(2,(t) =>{
							gameUI_game.SetPauseState(false);
						}));
					}
					_isRunTime = true;
				}
			}

			if (saveData.controlMethod == 0) {
				if (CLsaveData.GetInstance().currentTrain.GetFuelPercentage() > 0 && CLsaveData.GetInstance().currentTrain.GetRepairPercentage() > 0) {
					if (timeSinceLastMove > 1f) {
						if (trackEndPos.z < 12f){
								newState = 3;
						}else if (trackEndPos.z < 15f) {
							if (Mathf.Abs(trackEndPos.x) > 4f) {
								newState = 3;
							}
							else {
								newState = 2;
							}
						}
					}	
					else {
						newState = 0;
					}
				}
			}
			else {
				if (timeSinceLastMove > 1f) {
					if (trackEndPos.z < 4f) {
						newState = 1;
					}
					else {
						newState = 0; // this will happen automatically, but no harm in making sure
					}
				}
				else {
					newState = 0;
				}
			}
		}
		
		// A trigger is shown only if it comes after the last one shown. The End step also waits
		// 1.5 s of game time. Each dialog freezes time until its dismiss callback sets timeScale
		// back to 1.
		if (gameState == e_gameState.Playing) {
			if (tutorialTriggered != null) {
				if (lastTutorialTrigger == null || tutorialTriggered.tutorialNum > lastTutorialTrigger.tutorialNum) {
					float requireDelay = 0f;
					if (tutorialTriggered.tutorialNum == TutorialTrigger.TutorialNum.End) {
						requireDelay = 1.5f;
					}
					if (gameAge >= tutorialTriggeredGameAge + requireDelay) {
						bool showHighlightUI = false;
						
						if (tutorialTriggered.highlightLocator != null) {
							// get root canvas
							RectTransform rootCanvas = tutorialHighlightUI.transform.parent.GetComponent<RectTransform>();
							while (rootCanvas.GetComponent<Canvas>() == null) {
								rootCanvas = rootCanvas.parent.GetComponent<RectTransform>();
							}
							float canvasWidth = rootCanvas.sizeDelta.x;
							float canvasHeight = rootCanvas.sizeDelta.y;
							
							// Viewport coordinates, from 0 to 1, times the root canvas size give
							// the highlight's anchored position in canvas units.
							Vector3 tempViewport_3 = cam_main_persp.GetComponent<Camera>().WorldToViewportPoint(tutorialTriggered.highlightLocator.position);
							Vector2 tempViewport = new Vector2(tempViewport_3.x * canvasWidth, tempViewport_3.y * canvasHeight);
							
							RectTransform rt = tutorialHighlightUI.transform as RectTransform;
							rt.anchoredPosition = tempViewport;
							
							tutorialHighlightUI.SetActive(true);
							showHighlightUI = true;
						}
					
						switch (tutorialTriggered.tutorialNum) {
							case TutorialTrigger.TutorialNum.Coins: 
								if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
								gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialCoins"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, showHighlightUI);
								Time.timeScale = 0f;
								
								break;
							case TutorialTrigger.TutorialNum.Pickup:
								if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
								gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialPickup"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, showHighlightUI);
								Time.timeScale = 0f;
								break;
							case TutorialTrigger.TutorialNum.DropOff:
								if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
								gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialDropoff"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, showHighlightUI);
								Time.timeScale = 0f;
								break;
							case TutorialTrigger.TutorialNum.End:
								if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
								train.StopTrainSound();
								gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), onTutorialCompleted, showHighlightUI);
								Time.timeScale = 0f;
								break;
						}
					
						lastTutorialTrigger = tutorialTriggered;
						tutorialTriggered = null;
						tutorialTriggeredGameAge = 0f;
					}
				}
			}
		}
		
		gameUI_tutorial.SetAnimState(newState);	
	}

	// // // // // // // // //

	public void HandleTouchBegan(Vector2 touchPos) {
		if (gameState == e_gameState.Album) {
			gameUI_album.HandleTouchBegan(touchPos);
		}
		else if (gameState == e_gameState.Map) {
			gameUI_map.HandleTouchBegan(touchPos);
		}
	}

	public void HandleTouchMoved(Vector2 touchPos) {
		if (gameState == e_gameState.Album) {
			gameUI_album.HandleTouchMoved(touchPos);
		}
		else if (gameState == e_gameState.Map) {
			gameUI_map.HandleTouchMoved(touchPos);
		}
	}

	public void HandleTouchEnded(Vector2 touchPos) {
		if (gameState == e_gameState.Album) {
			gameUI_album.HandleTouchEnded(touchPos);
		}
		else if (gameState == e_gameState.Map) {
			gameUI_map.HandleTouchEnded(touchPos);
		}
	}

	public void HandleTouchCanceled(Vector2 touchPos) {
		if (gameState == e_gameState.Album) {
			gameUI_album.HandleTouchCanceled(touchPos);
		}
		else if (gameState == e_gameState.Map) {
			gameUI_map.HandleTouchCanceled(touchPos);
		}
	}

	// // // // // // // // //

	public void HandleBackButton () {
		if (GameManager.GetInstance().GetComponent<CLadManager>().IsAdInProgress()) {
			return;
		}
		
		if (GetInstance().purchaseManager.IsPurchaseInProgress() || GetInstance().purchaseManager.IsRestoreInProgress()) {
			return;
		}
		
		if (gameUI_dialogManager.TryToDismissDialog()) {
			return;
		}
		
		if (gameUI_coinStore.TryToDismissCoinStore()) {
			return;
		}

		switch (gameState) {
			case e_gameState.Loading:
				break;
			case e_gameState.StartScreen:
				Debug.Log("QUIT");
				Application.Quit();
				break;
			case e_gameState.DebugMenu:
				if (gameUI_debugMenu != null) {
					gameUI_debugMenu.HandleBackButton();
				}
				break;
			case e_gameState.GroundTypesScreen:
				gameUI_groundTypesScreen.HandleBackButton();
				break;
			case e_gameState.TrainScreen:
				gameUI_trainScreen.HandleBackButton();
				break;
			case e_gameState.Playing:
				gameUI_game.OnPauseButtonPressed();
				break;
			case e_gameState.Paused:
				gameUI_game.OnPauseButtonPressed();
				break;
			case e_gameState.AboutToContinue:
				gameUI_game.OnPauseButtonPressed();
				break;
			case e_gameState.GameOver_Continue:
				gameUI_gameOverContinue.HandleBackButton();
				break;
			case e_gameState.GameOver_Missions:
				gameUI_gameOverMission.HandleBackButton();
				break;
			case e_gameState.GameOver_End:
				gameUI_gameOverEnd.HandleBackButton();
				break;
			case e_gameState.FreeGift:
				
				break;
			case e_gameState.Fruity:
				gameUI_fruity.HandleBackButton();
				break;
			case e_gameState.Settings:
				gameUI_settings.HandleBackButton();
				break;
			case e_gameState.Missions:
				gameui_mission.HandleBackButton();
				break;
			case e_gameState.Store:
				gameUI_store.HandleBackButton();
				break;
			case e_gameState.Language:
				gameUI_language.HandleBackButton();
				break;
			case e_gameState.Credits:
				gameUI_credits.HandleBackButton();
				break;
			case e_gameState.Album:
				gameUI_album.HandleBackButton();
				break;
			case e_gameState.Uninitialised:
			default:
				break;
		}
	}
	
	/// <summary>
	/// Saves the run result, posts the score and records analytics. It is called when a run finally
	/// ends with no continue left.
	/// </summary>
	public void HandleGameOver() {
		
		CLsaveData saveData = CLsaveData.GetInstance();

		saveData.RecordEndResult(distanceTravelledThisGame, Mathf.FloorToInt(distanceReversedThisGame), passengersDroppedOffThisGame, passengersDisappointedThisGame);
		saveData.Save();
		
		GetComponent<CLgameCenterManager>().PostScore(distanceTravelledThisGame);
		
		GetComponent<CLanalytics>().RecordEndResult(numContinuesThisGame,
			distanceTravelledThisGame, 
			moneyCollectedThisGame,
			passengersCollectedThisGame, 
			passengersDroppedOffThisGame, 
			passengersDisappointedThisGame, 
			CLsaveData.GetInstance().currentTrain.trainType.editorLabel,
			train.GetMaxPassengers(),
			gameAge,
			saveData.controlMethod);
	}

	// // // // // // // // //

	public void HandleGoButton() {
		if (train.trainState == Train.e_trainState.Reversing) {
			stopReversing();
		}
	}

	// // // // // // // // //

	public void DoContinue() {
		
		trainReverseStartDistance = train.GetFrontDistanceFromStart();
		trainReverseTargetDistanceMin = trainReverseStartDistance - reverseMinDistance;
		trainReverseTargetDistanceMax = trainReverseStartDistance - reverseMaxDistance;
		
		train.SetTrainState(Train.e_trainState.StartingToReverse, 0f);
		setBufferState(e_bufferState.WaitingToReverse);
		
		numContinuesThisGame ++;
		distanceTravelledAtContinue = distanceTravelledThisGame;
		
		gameOverHaveSeenGameOverText = false;
		
		if (explosion != null) {
			Destroy(explosion);
		}
		explosion = Instantiate(prefab_explosion, Vector3.zero, Quaternion.identity);
		explosion.transform.parent = dynamicObjectParent;
		
		SetNextGameState(e_gameState.Playing);
	}
	
	public void DoRestart() {
		SetNextGameState(e_gameState.Loading);
	}
	
	// // // // // // // // //
	
	private void triggerPlane(float z) {

		int bestScore = CLsaveData.GetInstance().bestScore;

		if (bestScore > 20) {

			float planeTriggerZ = bestScore * 2;

			float zWidth = 10f;
			
			if (z >= (planeTriggerZ-zWidth) && z < (planeTriggerZ-zWidth)+2f) {
				if (plane == null) {
					plane = Instantiate(prefab_plane, new Vector3(0f, 0f, planeTriggerZ), Quaternion.identity);
					plane.transform.parent = dynamicObjectParent;
					plane.GetComponent<Banner>().SetNumber(bestScore);
				}
			}
		}

	}

	// // // // // // // // //

	public bool HavePassengers() {
		return train.GetNumPassengers() > 0;
	}
	
	// // // // // // // // //

	public bool noSteam{get;private set;}

	public void SetNoSteam(bool val) {
		noSteam = val;
	}

	// // // // // // // // //
	
	public void RecreateTrain() {

		train.SetCurrentTrain(CLsaveData.GetInstance().currentTrain);
		train.Reset(-trackList.GetStartZ());
		trainDistanceToCollision = 99999f;
		
		gameObject.GetComponent<CharacterGroupsLookahead>().Reset();
		
		if (explosion != null) {
			Destroy(explosion);
		}
		explosion = Instantiate(prefab_explosion, Vector3.zero, Quaternion.identity);
		explosion.transform.parent = dynamicObjectParent;
	}

	// // // // // // // // //

	private bool canContinue() {
		bool result = false;

		if (!isTutorial) {
			if (numContinuesThisGame < maxContinues && distanceTravelledThisGame >= continueMinScore) {
				result = true;
			}

			if (GameManager.GetInstance().infiniteContinues) {
				result = true;
			}
		}

		return result;
	}
	
	// // // // // // // // //

	public int GetContinueNum() {
		return numContinuesThisGame + 1;
	}

	// // // // // // // // //

	public int GetContinueCost() {
		return (numContinuesThisGame == 0) ? continueCost1 : continueCost2;
	}
	
	/// <summary>
	/// Stops the buffer animation, plays the crash sound, explosion and a full shake, and sets up
	/// the score screenshot camera. A normal run goes to GameOver_Continue when it can continue, or
	/// else to GameOver_Missions with the result saved. A tutorial run is marked failed and queues
	/// another tutorial on ground type 0.
	/// </summary>
	private void handleTrainCrash(e_gameEndReason reason) {
		
		train.SetBubbleType(Train.e_bubbleType.Crashed);
		
		trackList.SetBufferAnimating(false);

		Vector3 trackEndPos;
		float trackEndRot;
		trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);
		trackEndPos = trackList.GetBufferPos();
		
		// take screenshot
		if (GameManager.GetInstance().enableScreenShotSharing && isTutorial == false){
			screenShotCamera.transform.position = train.GetFrontPos() - screenShotCamera.transform.forward * 15;

			screenShotScoreText.text = string.Format(LanguageManager.Instance.GetTextValue("GameOverEnd.ScreenShotScoreTextFormat"), CLutil.FormatInteger(distanceTravelledThisGame));
		}
		
		uiAudioSource.PlayOneShot(trainCrashSound);
		explosion.GetComponent<VoxelExplosion>().ActivateAt(train.GetFrontPos());
		
		addCameraShake(1f);
		
		gameEndReason = reason;
		
		if (isTutorial == false) {
			if (canContinue()) {
				SetGameState(e_gameState.GameOver_Continue);
			}
			else {
				SetGameState(e_gameState.GameOver_Missions);
				HandleGameOver();
			}
		}
		else {
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordTutorialOutcome_Crash(distanceTravelledThisGame, CLsaveData.GetInstance().controlMethod);
			
			tutorialFailed = true;
			SetNextStartGroundType(0, true);
		}

	}
	
	/// <summary>
	/// Hitting a carriage or the engine ends play only while Playing, so collisions during
	/// game-over scenes are ignored.
	/// </summary>
	public void OnTrainCollision(TrainCarriage trainCarriage) {
		if (gameState == e_gameState.Playing) {
			train.SetTrainState(Train.e_trainState.Crashed, 0f);
		
			handleTrainCrash(e_gameEndReason.HitTrain);
		}
	}
	
	public void OnTrainCollision(TrainEngine trainEngine) {
		if (gameState == e_gameState.Playing) {
			train.SetTrainState(Train.e_trainState.Crashed, 0f);
		
			handleTrainCrash(e_gameEndReason.HitTrain);
		}
	}

	// // // // // // // // //

	private void tryToAddFixedTrack() {
		Vector3 trackEndPos;
		float trackEndRot;
		trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);

		TrackLocators trackLocators = groundList.GetFixedTrackAtPos(trackEndPos, trackEndRot);

		if (trackLocators != null) {
			trackList.AddFixedTrack(trackLocators);
		}
	}

	// // // // // // // // //

	private void tryToMakeMove(float fromX, float fromZ, float toX, float toZ, GameObject prefab) {
		if (groundList.CanMoveFromGroundPosToGroundPos(fromX, fromZ, toX, toZ)) {
			if (trackList.TryToAddTrack(prefab)) {
				tryToAddFixedTrack();

				lastMoveTime = Time.time;

				checkForNewAmbience();
			}
		}
	}

	// // // // // // // // //

	private void checkForNewAmbience() {
		
		int groundType = groundList.GetGroundTypeAtZ(trackList.GetTrackEndZ());
		print("groundType == "+groundType);

		startAmbienceForGroundType(groundType);
	}

	// // // // // // // // //

	public GameObject GetRandomPickupPrefab() {
		
		float pickupBoxChanceValue;
		if (CLsaveData.GetInstance().spinsRemaining > 0 || CLsaveData.GetInstance().spinsUsed > 0) {
			pickupBoxChanceValue = pickupBoxChance.ValueForInput(boxesCollectedThisGame);
		}
		else {
			pickupBoxChanceValue = pickupBoxChanceAtStart;
		}

		if (CLsaveData.GetInstance().lastGroundUnlockID == 0) {
			return !isTutorial && UnityEngine.Random.value < pickupBoxChanceValue ? prefab_pickup_box_newyear : prefab_pickup_coin_newyear;
		}
		else {
			return !isTutorial && UnityEngine.Random.value < pickupBoxChanceValue ? prefab_pickup_box : prefab_pickup_coin;
		}
	}
	
	// // // // // // // // //

	public void OnPickupCollision(Pickup pickup) {
		if (pickup.pickupType == Pickup.PickupType.Coin) {
			uiAudioSource.PlayOneShot(getCoinSound);
			
			int playerCoinMultipler = CLsaveData.GetInstance().GetCoinMultiplier();
			int prizeCoinMultiplier = 1;
			int totalCoinsReceived = playerCoinMultipler * prizeCoinMultiplier;
			
			gameUI_risers.AddRiser(pickup.transform.position, "$"+totalCoinsReceived, Color.green, 20f, 100f, 1f);
			CLsaveData.GetInstance().AddMoney(totalCoinsReceived, true, false);
			
			MissionsManager.Instance.MissionGather(MissionsData.MissionsType.GoldNum, totalCoinsReceived);
			moneyCollectedThisGame += totalCoinsReceived;
		}
		else {
			uiAudioSource.PlayOneShot(getTokenSound);
			
			gameUI_risers.AddRiser(pickup.transform.position, LanguageManager.Instance.GetTextValue("Game.1PrizeSpin"), Color.cyan, 20f, 100f, 1f);
			CLsaveData.GetInstance().AddSpin();
			MissionsManager.Instance.MissionGather(MissionsData.MissionsType.LuckDrawNum, 1);

			boxesCollectedThisGame ++;
		}
		DestroyObject(pickup.gameObject, 0.05f);
	}

	// // // // // // // // //

	private void updateCharacterPickups() {
		for (int i = pickupCharacterList.Count-1; i >= 0; i--) {

			PickupCharacterListEntry pickupCharacterEntry = pickupCharacterList[i];

			pickupCharacterEntry.frac = Mathf.Clamp(pickupCharacterEntry.frac + GameManager.GetInstance().GetGameDeltaTime() / train.pickupStopTimePerPassenger, 0f, 1f);

			Vector3 fromPos = pickupCharacterEntry.fromPos;
			Vector3 toPos = pickupCharacterEntry.toTransform.position - pickupCharacterEntry.toTransform.forward * 0.5f;

			Vector3 percentPos = fromPos + pickupCharacterEntry.frac * (toPos - fromPos);

			percentPos.y += 1.5f * Mathf.Sin(pickupCharacterEntry.frac * Mathf.PI);

			pickupCharacterEntry.gameObject.transform.position = percentPos;

			if (pickupCharacterEntry.frac >= 1f) {
				
				CLsaveData.GetInstance().IncrementPassengerTimesPickedUp(pickupCharacterEntry.characterID);
				
				train.AddPassenger(pickupCharacterEntry.characterID);
				gameUI_game.SetPassengersText();
				passengersCollectedThisGame ++;
				
				// Pickups less than a second apart step through the clip list in order. After a
				// longer gap it starts again from the first clip.
				if (gameAge > lastPickupGameAge + 1f) {
					lastPickupSoundNum = 0;
				}
				else {
					lastPickupSoundNum = (lastPickupSoundNum + 1) % pickupPassengerSounds.Length;
				}
				uiAudioSource.PlayOneShot(pickupPassengerSounds[lastPickupSoundNum]);
				lastPickupGameAge = gameAge;

				DestroyObject(pickupCharacterEntry.gameObject, 0.05f);

				pickupCharacterList.RemoveAt(i);
				
				// The third tutorial pickup shows the passenger tip. The highlight position is the
				// locator's screen position divided by the root canvas scale.
				if (isTutorial && passengersCollectedThisGame == 3) {
					RectTransform rootCanvas = tutorialHighlightUI.transform.parent.GetComponent<RectTransform>();
					while (rootCanvas.GetComponent<Canvas>() == null) {
						rootCanvas = rootCanvas.parent.GetComponent<RectTransform>();
					}
					Vector2 tempViewport = passengersTutorialHighlightLocator.position;
					tempViewport.x /= rootCanvas.localScale.x;
					tempViewport.y /= rootCanvas.localScale.y;
					RectTransform rt = tutorialHighlightUI.transform as RectTransform;
					rt.anchoredPosition = tempViewport;
					
					tutorialHighlightUI.SetActive(true);
					
					if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
					gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialPassengers"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, true);
					Time.timeScale = 0f;
				}
				
			}
		}
	}

	// // // // // // // // //

	public bool ShouldSpawnCharacterGroupAtZ(float z) {
		
		if (isTutorial) {
			return z >= 65f;
		}
		else {	
			int spawnTotalCharactersContinueAt = Mathf.RoundToInt(z * targetCharactersPerZ);
			return totalCharactersSpawned < spawnTotalCharactersContinueAt;
		}
	}

	// // // // // // // // //

	public void DidSpawnCharacterGroupAtZ(float z, int numCharacters) {

		totalCharactersSpawned += numCharacters;
	}
	
	/// <summary>
	/// At Z 100 with 0.1 per unit the target is 10, so with 7 spawned up to 3 more may go here. The
	/// result is never negative.
	/// </summary>
	public int GetMaxPickupsToSpawnAtZ(float z) {
		int spawnTotalPickupsDesiredAt = Mathf.RoundToInt(z * targetPickupsPerZ);

		return Mathf.Max(0, spawnTotalPickupsDesiredAt - totalPickupsSpawned);
	}
	
	public void DidSpawnPickupsAtZ(float z, int numPickups) {
		totalPickupsSpawned += numPickups;
	}

	// // // // // // // // //

	public void OnCharacterGroupLookaheadCollision(CharacterGroup characterGroup) {
		gameObject.GetComponent<CharacterGroupsLookahead>().AddCharacterGroupAtTrackSection(characterGroup, train.GetLookaheadTrackSegmentNum());
	}
	
	// // // // // // // // //

	public void OnCharacterGroupCollision(CharacterGroup characterGroup) {

		int numCharactersForWay = characterGroup.GetNumCharacters();

		if (numCharactersForWay > 0) {
			if (train.GetNumSpaces() > 0) {
				train.SetTrainState(Train.e_trainState.StoppingForPickup, 0f);
				currentCharacterGroup = characterGroup;
			}
			else {

				passengersDisappointedThisGame += numCharactersForWay;

				train.trainOneShotAudioSource.PlayOneShot(trainFullSound);

				characterGroup.AddBubble(prefab_bubble_sad);
			}
		}
	}
	
	// // // // // // // // //

	public bool OnTrainDoPickup() {

		int numSpacesLeft = train.GetNumSpaces();
		int numCharacters = currentCharacterGroup.GetNumCharacters();
		
		if (numSpacesLeft < 1 || numCharacters < 1) {
			if (numCharacters < 1) {
				gameObject.GetComponent<CharacterGroupsLookahead>().RemoveCharacterGroup(currentCharacterGroup);
				DestroyObject(currentCharacterGroup.gameObject, 0.05f);
			}
			else if (numSpacesLeft < 1) {
				
				passengersDisappointedThisGame += numCharacters;
				
				train.trainOneShotAudioSource.PlayOneShot(trainFullSound);
				currentCharacterGroup.AddBubble(prefab_bubble_sad);
			}

			currentCharacterGroup = null;
			return true;
		}
		else {

			int characterID;
			GameObject character = currentCharacterGroup.GetFirstCharacter(out characterID);

			if (character != null) {

				character.transform.SetParent(dynamicObjectParent, true);

				PickupCharacterListEntry newPickupCharacterListEntry = new PickupCharacterListEntry();

				newPickupCharacterListEntry.characterID = characterID;
				newPickupCharacterListEntry.gameObject = character;
				newPickupCharacterListEntry.fromPos = character.transform.position;
				newPickupCharacterListEntry.toTransform = train.GetFirstCarriageTransform();
				newPickupCharacterListEntry.frac = 0f;

				pickupCharacterList.Add(newPickupCharacterListEntry);

				MissionsManager.Instance.MissionGather(MissionsData.MissionsType.PickedUpPassenger, 1);
				
				if (CLsaveData.GetInstance().HaveSeenCharacterInAlbum(newPickupCharacterListEntry.characterID) == false) {
					MissionsManager.Instance.MissionGather(MissionsData.MissionsType.PickedUpPassenger_New, 1);
				}

				currentCharacterGroup.RemoveBubble();

				// Each boarding pushes the gap out by increaseOnPickup, up to the pickup cap. For
				// example, base 5, increase 1.5 and cap 6 give 6.
				float trainTargetDistanceBehind_cur_maxPickup = trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame);
				if (trainTargetDistanceBehind_base < trainTargetDistanceBehind_cur_maxPickup) {
					trainTargetDistanceBehind_base = Mathf.Min(trainTargetDistanceBehind_base + trainTargetDistanceBehind_increaseOnPickup.ValueForInput(distanceTravelledThisGame), trainTargetDistanceBehind_cur_maxPickup);
				}	
			}
		
			return false; // more to be added

	}

	}

	// // // // // // // // //

	private void updateCharacterDropoffs() {
		for (int i = dropoffCharacterList.Count-1; i >= 0; i--) {

			DropoffCharacterListEntry dropoffCharacterEntry = dropoffCharacterList[i];

			dropoffCharacterEntry.frac = Mathf.Clamp(dropoffCharacterEntry.frac + GameManager.GetInstance().GetGameDeltaTime() / train.dropoffStopTimePerPassenger, 0f, 1f);

			Vector3 fromPos = dropoffCharacterEntry.fromTransform.position - dropoffCharacterEntry.fromTransform.forward * 0.5f;
			Vector3 toPos = dropoffCharacterEntry.toPos;

			Vector3 percentPos = fromPos + dropoffCharacterEntry.frac * (toPos - fromPos);

			percentPos.y += 1.5f * Mathf.Sin(dropoffCharacterEntry.frac * Mathf.PI);

			dropoffCharacterEntry.gameObject.transform.position = percentPos;

			if (dropoffCharacterEntry.frac >= 1f) {
				
				MissionsManager.Instance.MissionGather(MissionsData.MissionsType.DroppedOffPassenger, 1);
				if (CLsaveData.GetInstance().HaveSeenCharacterInAlbum(dropoffCharacterEntry.characterID) == false) {
					MissionsManager.Instance.MissionGather(MissionsData.MissionsType.DroppedOffPassenger_New, 1);
				}

				dropoffCharacterList.RemoveAt(i);
				int playerCoinMultipler = CLsaveData.GetInstance().GetCoinMultiplier();
				int prizeCoinMultiplier = 1;

				// Two specific train item IDs double the drop-off reward.
				if (CLsaveData.GetInstance().currentTrain.trainType.ItemID == 2018
					|| CLsaveData.GetInstance().currentTrain.trainType.ItemID == 2019) {
					prizeCoinMultiplier = 2;
				}
	
				int totalCoinsReceived = playerCoinMultipler * prizeCoinMultiplier;

				gameUI_risers.AddRiser(percentPos, "$"+totalCoinsReceived, Color.green, 20f, 100f, 1f);
				uiAudioSource.PlayOneShot(dropOffPassengerSound);

				CLsaveData saveData = CLsaveData.GetInstance();
				saveData.IncrementPassengerTimesDroppedOff(dropoffCharacterEntry.characterID);
				saveData.AddMoney(totalCoinsReceived, true, false);
				moneyCollectedThisGame += totalCoinsReceived;

				passengersDroppedOffThisGame ++;
				gameUI_game.SetPassengersText();
			}
		}
	}

	// // // // // // // // //

	public bool ShouldSpawnDropoffStationAtZ(float z) {
		if (z - lastDropoffStationZ < minDistanceBetweenDropoffStations) {
			return false;
		}

		return true;
	}

	// // // // // // // // //

	public void DidSpawnDropoffStationAtZ(float z) {
		// Each station widens the next gap by 10, so stations get sparser as the run goes on.
		lastDropoffStationZ = z;
		minDistanceBetweenDropoffStations += 10f;
	}

	// // // // // // // // //

	public void OnCharacterDropoffCollision(CharacterDropoff characterDropoff) {
		int totalEmptyCharacterSpaces = characterDropoff.GetNumCharacterSpacesAvailable();

		if (totalEmptyCharacterSpaces > 0) {
			train.SetTrainState(Train.e_trainState.StoppingForDropoff, 0f);
			currentDropoff = characterDropoff;
		}
	}

	// // // // // // // // //

	public bool OnTrainDoDropoff() {
		
		int totalEmptyCharacterSpaces = currentDropoff.GetNumCharacterSpacesAvailable();

		if (train.GetNumPassengers() < 1 || totalEmptyCharacterSpaces < 1) {
			currentDropoff = null;
			return true;
		}
		else {
			int takingCharacterID = train.RemovePassenger();

			GameObject dropoffResident = currentDropoff.DropoffCharacter(takingCharacterID);

			if (dropoffResident == null) {
				currentDropoff = null;
				return true;
			}
			else {
				
				Vector3 settledPosition = dropoffResident.transform.position;
				
				// The resident is moved to the carriage and animated back to where the station
				// placed it.
				dropoffResident.transform.position = train.GetFirstCarriageTransform().position;

				DropoffCharacterListEntry newDropoffCharacterEntry = new DropoffCharacterListEntry();

				newDropoffCharacterEntry.gameObject = dropoffResident;
				newDropoffCharacterEntry.characterID = takingCharacterID;
				newDropoffCharacterEntry.fromTransform = train.GetFirstCarriageTransform();
				newDropoffCharacterEntry.toPos = settledPosition;
				newDropoffCharacterEntry.frac = 0f;

				dropoffCharacterList.Add(newDropoffCharacterEntry);

				if (currentDropoff.bubbleLocation != null) {
					GameObject happyBubble = Instantiate(prefab_bubble_happy);
					happyBubble.transform.SetParent(currentDropoff.bubbleLocation, false);
				}
				else {
					Debug.Log("currentDropoff has no bubbleLocation");
				}
				
				float trainTargetDistanceBehind_cur_maxDropoff = trainTargetDistanceBehind_maxDropoff.ValueForInput(distanceTravelledThisGame);
				if (trainTargetDistanceBehind_base < trainTargetDistanceBehind_cur_maxDropoff) {
					trainTargetDistanceBehind_base = Mathf.Min(trainTargetDistanceBehind_base + trainTargetDistanceBehind_increaseOnDropoff.ValueForInput(distanceTravelledThisGame), trainTargetDistanceBehind_cur_maxDropoff);
				}	

				return false; // more to be dropped off
			}
		}
	}

	// // // // // // // // //

	private void startAmbienceForGroundType(int groundType) {
		
		print("groundTypeData count = "+groundList.groundTypeData.Count);
		print("key"+groundList.groundTypeData.ElementAt(0).Key);

		AudioClip ambienceManagerClip = ambienceManagers[currentAmbienceManager].GetClip();
		AudioClip groundTypeClip = groundList.groundTypeData[groundType].ambienceClip;
	
		if (ambienceManagerClip != null && groundTypeClip != null) {
			if (ambienceManagerClip != groundTypeClip) {
				ambienceManagers[currentAmbienceManager].StopAmbience();
			
				currentAmbienceManager = 1 - currentAmbienceManager; // switches between 0 and 1
			}
		}

		ambienceManagers[currentAmbienceManager].StartAmbience(groundTypeClip);
	}

	// // // // // // // // //

	public void SetWantSideCamera (bool val) {
		wantSideCamera = val;
	}

	// // // // // // // // //

	private void addCameraShake(float amount) {

		currentShakePhase.x = UnityEngine.Random.Range(0f, 360f);
		currentShakePhase.y = UnityEngine.Random.Range(0f, 360f);

		currentShakeSpeed.x = UnityEngine.Random.Range(shakeSpeedMin, shakeSpeedMax);
		currentShakeSpeed.y = UnityEngine.Random.Range(shakeSpeedMin, shakeSpeedMax);

		currentShakeIntensity.x = UnityEngine.Random.Range(shakeIntensityMin, shakeIntensityMax);
		currentShakeIntensity.y = UnityEngine.Random.Range(shakeIntensityMin, shakeIntensityMax);

		currentShakeAmount = Mathf.Clamp(amount, 0f, 1f);
	}
	
	// // // // // // // // //

	private void setCameraPositions(bool smooth) {

		Vector3 trainPos;
		float trainRot;
		train.GetTrainPositionAndRotation(out trainPos, out trainRot);

		Vector3 trackPos;
		float trackRot;
		trackList.GetTrackEndPositionAndRotation(out trackPos, out trackRot);
		trackPos = trackList.GetBufferPos();

		Vector3 targetPos = Vector3.zero;
		float targetRot = 0f;
	
		e_followType followTypeToUse = followType;
		e_cameraDistance cameraDistanceToUse = cameraDistance;
		e_rotateType rotateTypeToUse = rotateType;
		
		if (gameState == e_gameState.GameOver_Continue || gameState == e_gameState.GameOver_End) {
			cameraDistanceToUse = e_cameraDistance.Medium;
			rotateTypeToUse = e_rotateType.Fixed3;
			followTypeToUse = e_followType.Train_XZ2;
		}
		
		// update target position
		
		switch (followTypeToUse) {
			case e_followType.Train_XZ:
				targetPos = trainPos;
				targetRot = trainRot;
			break;
			case e_followType.Train_XZ2:
				targetPos = trainPos;
				float followAmount = 0.65f;
				targetPos.x += 1f * followAmount;
				targetPos.z -= 2f * followAmount;
				targetRot = trainRot;
			break;
			case e_followType.Train_Z:
				targetPos = trainPos;
				targetPos.x = 0f;
				targetRot = trainRot;
			break;
			case e_followType.Track:
				targetPos = trackPos;
				targetRot = trackRot;
			break;
			case e_followType.Track_Constrained:
			
				// On screens narrower than 0.68 the target leads 4 units toward a left or right
				// turn. X is then clamped to a range that shrinks from 4 at aspect 0.56 to 1 at
				// 0.75.
				float constAspectRatio = cam_main_persp.GetComponent<Camera>().aspect;
			
				targetPos = trackPos;
				
				if (constAspectRatio < 0.68f) {
					switch (currentDirection) {
						case e_direction.Left:	targetPos.x -= 4f; break;
						case e_direction.Right:	targetPos.x += 4f; break;
					}
				}

				float constXFollowMax = CLutil.MapRange_clamp(constAspectRatio, 0.56f, 0.75f, 4f, 1f);
				targetPos.x = Mathf.Clamp(targetPos.x, -constXFollowMax, constXFollowMax);

				targetRot = trackRot;
			break;
			case e_followType.Both_XZ:
			
				float bothAspectRatio = cam_main_persp.GetComponent<Camera>().aspect;
			
				targetPos = (trainPos + trackPos) / 2f;

				targetPos.x = Mathf.Clamp(targetPos.x, trackPos.x-2f, trackPos.x+2f);

				float xFollowMax = CLutil.MapRange_clamp(bothAspectRatio, 0.56f, 0.75f, 4f, 1f);
				targetPos.x = Mathf.Clamp(targetPos.x, -xFollowMax, xFollowMax);
				targetPos.z = Mathf.Clamp(targetPos.z, trackPos.z-10f, trackPos.z+10f);
				targetRot = 0f;
				break;
			case e_followType.Both_Z:
				targetPos = (trainPos + trackPos) / 2f;
				targetPos.x = 0f;
				targetRot = 0f;
				break;
		}
		
		// update target rotation
		
		switch (rotateTypeToUse) {
			case e_rotateType.Rotating:
				break;
			case e_rotateType.Fixed1:
				targetRot = 0f;
				break;
			case e_rotateType.Fixed2:
				targetRot = wantSideCamera ? -40f : -12f;
				break;
			case e_rotateType.Fixed3:
				targetRot = -30f;
				break;
		}
		
		if (smooth) {
			followPos = Vector3.SmoothDamp(followPos, targetPos, ref followPos_velocity, 0.5f);
			followRot = Mathf.SmoothDampAngle(followRot, targetRot, ref followRot_velocity, 0.5f);
		}
		else {
			followPos = targetPos;
			followPos_velocity = Vector3.zero;
			followRot = targetRot;
			followRot_velocity = 0f;
		}
		
		// Protects against SmoothDampAngle giving NaN, which would break the camera position.
		if (float.IsNaN(followRot)) {
			followRot = targetRot;
		}
		
		float targetCamDist = 8f;
		switch (cameraDistanceToUse) {
			case e_cameraDistance.Near: 	targetCamDist = 8f; break;
			case e_cameraDistance.Medium: 	targetCamDist = 16f; break;
			case e_cameraDistance.Far: 		targetCamDist = 32f; break;
			case e_cameraDistance.Dynamic: default:
			
				float aspectRatio = cam_main_persp.GetComponent<Camera>().aspect;
				
				if (aspectRatio < 0.68f) {
					targetCamDist = Mathf.Max(trackOffsetXToCamDist_narrow.ValueForInput(Mathf.Abs(trackPos.x - trainPos.x)), trackOffsetZToCamDist_narrow.ValueForInput((trackPos - trainPos).magnitude));
				}
				else {
					targetCamDist = Mathf.Max(trackOffsetXToCamDist.ValueForInput(Mathf.Abs(trackPos.x - trainPos.x)), trackOffsetZToCamDist.ValueForInput((trackPos - trainPos).magnitude));
				}
			break;
		}
		
		if(wantSideCamera){
			targetCamDist = targetCamDist + 5;
		}
		
		// A smoothing time of 0 snaps the distance when smooth is false.
		camDist = Mathf.SmoothDamp(camDist, targetCamDist, ref camDist_velocity, smooth ? camDistSmoothTime : 0f);

		float lastFrameDelta = GameManager.GetInstance().GetGameDeltaTime();

		// Phases wrap into 0–360 degrees. The amount decays linearly and is cut to 0 below 0.01,
		// so small shakes end cleanly.
		currentShakePhase += currentShakeSpeed * lastFrameDelta;
		if (currentShakePhase.x < 0f) currentShakePhase.x += 360f;
		if (currentShakePhase.x >= 360f) currentShakePhase.x -= 360f;
		if (currentShakePhase.y < 0f) currentShakePhase.y += 360f;
		if (currentShakePhase.y >= 360f) currentShakePhase.y -= 360f;

		currentShakeAmount = Mathf.Max(0f, currentShakeAmount - shakeDamping * lastFrameDelta);
		if (currentShakeAmount < 0.01f) currentShakeAmount = 0f;

		Vector3 shakeOffset = new Vector3(Mathf.Sin(currentShakePhase.x * Mathf.Deg2Rad) * currentShakeIntensity.x * currentShakeAmount, Mathf.Sin(currentShakePhase.y * Mathf.Deg2Rad) * currentShakeIntensity.y * currentShakeAmount, 0f);
		
		// update camera position
		
		cam_main_persp.transform.position = followPos - camDist * new Vector3( Mathf.Sin(followRot * Mathf.Deg2Rad), -1, Mathf.Cos(followRot * Mathf.Deg2Rad));

		Vector3 camUpDir = followPos;
		// Only Train_XZ and Train_Z aim a quarter of the distance above the target. The other
		// follow types look straight at it.
		if (followTypeToUse != e_followType.Train_XZ2 && followTypeToUse != e_followType.Both_XZ && followTypeToUse != e_followType.Both_Z && followTypeToUse != e_followType.Track && followTypeToUse != e_followType.Track_Constrained) {
		 	camUpDir.y += camDist * 0.25F;

		}
		
		cam_main_persp.transform.LookAt(camUpDir + shakeOffset);

	}

	// // // // // // // // //

	private void setActiveCamera() {
		if (!cam_main_persp.activeSelf) {
			cam_main_persp.SetActive(true);
		}
	}

	// // // // // // // // //

	private void moveUp() {
		if (gameState == e_gameState.Playing) {

			float currentTrackFromZ;
			float currentTrackToZ;
			int undisplayedRotation;
			trackList.GetTrackCoordsAndDirection(out currentTrackFromZ, out currentTrackToZ, out undisplayedRotation);

			GameObject trackPrefab = null;
			
			switch (trackList.GetTrackEndDirection()) {
				case 0: trackPrefab = prefab_track_straight_1; break;
				case 1: trackPrefab = prefab_track_left_1; break;
				case 2: break;
				case 3: trackPrefab = prefab_track_right_1; break;
			}

			if (trackPrefab != null) {
				tryToMakeMove(currentTrackFromZ, currentTrackToZ, currentTrackFromZ, currentTrackToZ + 2f, trackPrefab);
				if(isTutorial == false){
					triggerPlane(currentTrackToZ);
				}
			}
		}
	}

	// // // // // // // // //

	private void moveDown() {
		if (gameState == e_gameState.Playing) {

			float currentTrackFromZ;
			float currentTrackToZ;
			int undisplayedRotation;
			trackList.GetTrackCoordsAndDirection(out currentTrackFromZ, out currentTrackToZ, out undisplayedRotation);

			GameObject trackPrefab = null;
			
			switch (trackList.GetTrackEndDirection()) {
				case 0: break;
				case 1: trackPrefab = prefab_track_right_1; break;
				case 2: trackPrefab = prefab_track_straight_1; break;
				case 3: trackPrefab = prefab_track_left_1; break;
			}

			if (trackPrefab != null) {
				tryToMakeMove(currentTrackFromZ, currentTrackToZ, currentTrackFromZ, currentTrackToZ - 2f, trackPrefab);
			}
		}
	}
	
	// // // // // // // // //
	
	private void moveLeft() {
		if (gameState == e_gameState.Playing) {

			float currentTrackFromZ;
			float currentTrackToZ;
			int undisplayedRotation;
			trackList.GetTrackCoordsAndDirection(out currentTrackFromZ, out currentTrackToZ, out undisplayedRotation);

			GameObject trackPrefab = null; 
			
			switch (trackList.GetTrackEndDirection()) {
				case 0: trackPrefab = prefab_track_left_1; break;
				case 1: break;
				case 2: trackPrefab = prefab_track_right_1; break;
				case 3: trackPrefab = prefab_track_straight_1; break;
			}

			if (trackPrefab != null) {
				tryToMakeMove(currentTrackFromZ, currentTrackToZ, currentTrackFromZ - 2f, currentTrackToZ, trackPrefab);
			}
		}
	}
	
	// // // // // // // // //

	private void moveRight() {
		if (gameState == e_gameState.Playing) {
			float currentTrackFromZ;
			float currentTrackToZ;
			int undisplayedRotation;
			trackList.GetTrackCoordsAndDirection(out currentTrackFromZ, out currentTrackToZ, out undisplayedRotation);

			GameObject trackPrefab = null;
			
			switch (trackList.GetTrackEndDirection()) {
				case 0: trackPrefab = prefab_track_right_1; break;
				case 1: trackPrefab = prefab_track_straight_1; break;
				case 2: trackPrefab = prefab_track_left_1; break;
				case 3: break;
			}

			if (trackPrefab != null) {
				tryToMakeMove(currentTrackFromZ, currentTrackToZ, currentTrackFromZ + 2f, currentTrackToZ, trackPrefab);
			}
		}
	}
	
	// // // // // // // // //

	public void HandleInputUp () {
		if (gameState == e_gameState.StartScreen && gameUI_startScreen.CanStartGame() && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null && gameStateAge >= 1f) { // delay to ensure splash and other screenshots have been displayed
			tryToStartGame();
		}
			
		if (gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue) {
			setWantDirection(e_direction.Up);
		}
	}

	// // // // // // // // //

	public void HandleInputDown () {
		if (gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue) {
			setWantDirection(e_direction.Down);
		}
	}

	// // // // // // // // //

	public void HandleInputLeft () {
		if (gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue) {
			setWantDirection(e_direction.Left);
		}
	}

	// // // // // // // // //

	public void HandleInputRight () {
		if (gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue) {
			setWantDirection(e_direction.Right);
		}
	}

	/// <summary>
	/// A tap on the start screen after the splash images acts like Up and starts the run.
	/// </summary>
	public void HandleInputTap () {
		if (gameState == e_gameState.StartScreen && gameUI_startScreen.splashImagesDone && gameStateAge >= 1f) {
			HandleInputUp();
		}
	}

	// // // // // // // // //

	void lightingInit (GroundData.LightSettings lightSettings) {
		sourceLightSettings = lightSettings;
		targetLightSettings = lightSettings;
		lightSettingsFadeTime = 999f;
		lightingUpdate(1f);
	}

	/// <summary>
	/// The new fade starts from the old target, so a switch mid-fade jumps to the end of the old
	/// fade first.
	/// </summary>
	void lightingSwitchToGroundType (int groundType) {
		sourceLightSettings = targetLightSettings;
		targetLightSettings = groundData.groundTypes[groundType].normalLightSettings;
		lightSettingsFadeTime = 0f;
	}

	/// <summary>
	/// Stops once 2 s have passed, and skips frames with no game time, so a paused game does not
	/// advance the fade.
	/// </summary>
	void lightingUpdate () {
		
		const float destFadeTime = 2f;
		if (lightSettingsFadeTime >= destFadeTime) {
			return;
		}
		
		float frameLength = GameManager.GetInstance().GetGameDeltaTime();
		if (frameLength <= 0) {
			return;
		}
		
		lightSettingsFadeTime += frameLength;
		
		lightingUpdate(CLutil.MapRange_clamp(lightSettingsFadeTime, 0f, destFadeTime, 0f, 1f));
	}

	/// <summary>
	/// Blends ambient light and the directional light channel by channel. A frac of 0.5 gives the
	/// midpoint of each value.
	/// </summary>
	void lightingUpdate (float frac) {

		RenderSettings.ambientLight = new Color(CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.r, targetLightSettings.ambientColor.r),
												CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.g, targetLightSettings.ambientColor.g),
												CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.b, targetLightSettings.ambientColor.b),
												CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.a, targetLightSettings.ambientColor.a));
		RenderSettings.ambientIntensity = 		CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientIntensity, targetLightSettings.ambientIntensity);

		light.color = new Color(CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.r, targetLightSettings.lightColor.r),
								CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.g, targetLightSettings.lightColor.g),
								CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.b, targetLightSettings.lightColor.b),
								CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.a, targetLightSettings.lightColor.a));
		light.intensity = 		CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightIntensity, targetLightSettings.lightIntensity);
		light.shadowStrength = 	CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.shadowStrength, targetLightSettings.shadowStrength);
	}

	// // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // // //
	// levelLoading

	private void setLoadingState(LoadingState newState) {
		Debug.Log("AT AGE " + loadingTimeSinceStart + " SET STATE TO " + newState);
		
		loadingState = newState;
		
		if (newState == LoadingState.CheckingPerformance) {
			perfCheckReset();
		}
	}
	
	private void levelLoadingInit() {
		loadingState = LoadingState.Idle;
		loadingTimeSinceStart = 0f;
	}
	
	private void levelLoadingStart() {
		setLoadingState(LoadingState.StartLoadingLevel);
		loadingTimeSinceStart = 0f;
	}
	
	/// <summary>
	/// Uses unscaled time so loading still moves forward if timeScale is 0.
	/// </summary>
	private void levelLoadingTick() {
		
		loadingTimeSinceStart += Time.unscaledDeltaTime;
		
		switch (loadingState) {
		
			case LoadingState.Idle:
				break;
			
			case LoadingState.StartLoadingLevel:
				Debug.Log("------>Chose to start on ground type " + startGroundType);
				chooseStartGroundType();
				Debug.Log("Chose to start on ground type " + startGroundType);
				
				groundList.SetOnlyGroundTypeRequired(startGroundType);
				
				setLoadingState(LoadingState.LoadingLevel);
				break;
		
			case LoadingState.LoadingLevel:
				if (groundList.IsLoadingComplete()) {
					Debug.Log("ABOUT TO CREATE SETUP");
					lightingInit(groundData.groundTypes[startGroundType].normalLightSettings);
					createSetup();
					
					// The frame-rate check runs once per session, on the first load whose start
					// type is 0. Other loads apply the saved settings.
					if (haveDonePerfCheck) {
						minLoadingTime = Mathf.Max(0.5f, loadingTimeSinceStart + 0.2f);
						setLoadingState(LoadingState.WaitForMinimumTime);
					}
					else if (startGroundType != 0) {
						PerfSettingsSetFromSaveData();
						minLoadingTime = Mathf.Max(0.5f, loadingTimeSinceStart + 0.2f);
						setLoadingState(LoadingState.WaitForMinimumTime);
					}
					else {
						setLoadingState(LoadingState.CheckingPerformance);
						haveDonePerfCheck = true;
					}
				}
				break;
		
			case LoadingState.CheckingPerformance:
				perfCheckUpdate();
				break;
		
			case LoadingState.WaitForMinimumTime:
				if (loadingTimeSinceStart > minLoadingTime) {
					SetGameState(e_gameState.StartScreen);
					setLoadingState(LoadingState.Idle);
				}
				break;
		}
	}
	
	// // // // // // // // //
	
	private void perfCheckReset() {
		halfRes = false;
		perfCheckStartRes(halfRes);
	}
	
	/// <summary>
	/// Creates a 20-slot result per candidate and halves the resolution when asked, then begins
	/// with the first candidate.
	/// </summary>
	private void perfCheckStartRes(bool _halfRes) {
		
		halfRes = _halfRes;
		perfSettings = halfRes ? perfSettings_halfRes : perfSettings_fullRes;
		
		int numResults = perfSettings.Length;
		perfResults = new PerfResults[numResults];
		for (int i = 0; i < numResults; i++) {
			perfResults[i] = new PerfResults();
			perfResults[i].perfCheckTimes = new float[20];
			perfResults[i].min = 9999f;
			perfResults[i].total = 0f;
			perfResults[i].max = 0f;
		}

		if (halfRes) {
			Screen.SetResolution(fullScreenWidth/2, fullScreenHeight/2, true);
		}
		
		perfCheckStartStage(0);
	}
	
	/// <summary>
	/// Applies one candidate at a 60 fps target. Its first update only stamps the time, so the
	/// frame where settings change is not measured.
	/// </summary>
	private void perfCheckStartStage(int stageNum) {
		perfCheckStage = stageNum;
		perfCheckCount = 0;
		
		perfCheckLastTime = Time.time;
		
		Application.targetFrameRate = 60;

		PerfSettings set = perfSettings[stageNum];
		
		QualitySettings.SetQualityLevel(set.qualityLevel, true);
		QualitySettings.antiAliasing = set.antialiasing ? 2 : 0;
	}
	
	/// <summary>
	/// Sorts each candidate's 20 intervals and keeps the middle 14, dropping the 3 fastest and 3
	/// slowest. Mean fps is 14 divided by their sum, so 0.28 s gives 50 fps. The first candidate at
	/// 55 or more is saved at 60 fps. Otherwise the first one not limited to 60 that reaches 28 is
	/// saved at 30. Failing both, the check reruns at half resolution, and then takes the best mean
	/// at 30.
	/// </summary>
	private void perfCheckEnd() {

		int res60Num = -1;
		int res30Num = -1;
		int resMeanNum = -1;
		float resMeanVal = 0f;
		
		string fpsDebugStr = string.Empty;
	
		for (int i = 0; i < perfSettings.Length; i++) {
		
			PerfResults res = perfResults[i];
		
			res.perfCheckTimes = (from v in res.perfCheckTimes orderby v select v).ToArray();
		
			int frameCount = res.perfCheckTimes.Length;
		
			for (int j = 0; j < frameCount - 6; j++) {
				float val = res.perfCheckTimes[j+3];
			
				if (j < res.min) res.min = val;
				if (j > res.max) res.max = val;
			
				res.total += val;
			}
		
			float meanFPS = (frameCount - 6) / res.total;
		
			if (meanFPS >= 55f) {
				if (res60Num < 0) res60Num = i;
			}
			if (perfSettings[i].only60 == false && meanFPS >= 28f) {
				if (res30Num < 0) res30Num = i;
			}
		
			if (meanFPS > resMeanVal) {
				resMeanNum = i;
				resMeanVal = meanFPS;
			}

			if (i % 2 == 1) fpsDebugStr += "    ";
			else fpsDebugStr += "\n";
			fpsDebugStr += "" + i + ": avg=" + meanFPS;
		}

		Debug.Log(fpsDebugStr);
		
		bool foundValidPerfSettings = false;
		
		if (res60Num >= 0) {
			PerfSettings set = perfSettings[res60Num];
			perfSettingsSetAndSave(60, halfRes, set.qualityLevel, set.antialiasing);
			foundValidPerfSettings = true;
		}
		else if (res30Num >= 0) {
			PerfSettings set = perfSettings[res30Num];
			perfSettingsSetAndSave(30, halfRes, set.qualityLevel, set.antialiasing);
			foundValidPerfSettings = true;
		}
		else if (halfRes == false) {
			perfCheckStartRes(true); // to half res
		}
		else {
			PerfSettings set = perfSettings[resMeanNum];
			perfSettingsSetAndSave(30, halfRes, set.qualityLevel, set.antialiasing);
			foundValidPerfSettings = true;
		}
		
		if (foundValidPerfSettings) {
			minLoadingTime = Mathf.Max(0.5f, loadingTimeSinceStart + 0.2f);
			setLoadingState(LoadingState.WaitForMinimumTime);
		}
		
	}
	
	/// <summary>
	/// Records one frame interval per call into the current candidate's slots. After 20 samples it
	/// moves to the next candidate or finishes.
	/// </summary>
	private void perfCheckUpdate() {
	
		float clock = Time.time;

		float timeTake = clock - perfCheckLastTime;
		if (perfCheckCount > 0) {
		
			PerfResults res = perfResults[perfCheckStage];
			res.perfCheckTimes[perfCheckCount-1] = timeTake;
		
			if (perfCheckCount == res.perfCheckTimes.Length) {
			
				perfCheckStage++;
			
				if (perfCheckStage < perfSettings.Length) {
					perfCheckStartStage(perfCheckStage);
				}
				else {
					perfCheckEnd();
				}
			}
			else {
			
				perfCheckCount++;
			}
		}
		else {
			perfCheckCount++;
		}

		perfCheckLastTime = clock;
	}
	
	// // // // // // // // //
		
	private void perfSettingsSetAndSave(int frameRate, bool halfRes, int qualityLevel, bool antialiasing) {
		CLsaveData saveData = CLsaveData.GetInstance();
		saveData.SetPerfSettings(frameRate, halfRes, qualityLevel, antialiasing);
		saveData.Save();
		PerfSettingsSetFromSaveData();
	}
	
	// // // // // // // // //
	
	public void PerfSettingsSetFromSaveData() {
		CLsaveData saveData = CLsaveData.GetInstance();
		bool batterySaver = saveData.batterySaverEnabled;
		int frameRate = batterySaver ? 30 : saveData.perfSettingsFrameRate;
		bool halfRes = saveData.perfSettingsHalfRes;
		int qualityLevel = batterySaver ? 0 : saveData.perfSettingsQualityLevel;
		bool antialiasing = batterySaver ? false : saveData.perfSettingsAntialiasing;
		_perfSettingsSet(frameRate, halfRes, qualityLevel, antialiasing);
	}
	
	// // // // // // // // //

	private void _perfSettingsSet(int frameRate, bool halfRes, int qualityLevel, bool antialiasing) {
		Debug.Log("SET TO " + frameRate + "FPS, " + (halfRes ? "HALF" : "FULL") + " RES, QUALITY " + qualityLevel + " AA " + antialiasing);
		
		if (halfRes) {
			Debug.Log("ABOUT TO SET HALF RES " + (fullScreenWidth/2) + "x" + (fullScreenHeight/2));
			Screen.SetResolution(fullScreenWidth/2, fullScreenHeight/2, true);
		}
		QualitySettings.SetQualityLevel(qualityLevel, true);
		QualitySettings.antiAliasing = antialiasing ? 2 : 0;
		
		Application.targetFrameRate = frameRate;
		
	}

	// // // // // // // // //

	public void HandlePauseButton() {
		
		if (gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue) {
			
			PlayDefaultButtonSound();
			
			SetGameState(e_gameState.Paused);
			gameUI_game.SetPauseState(true);
			gameUI_pause.Show();

			train.StopTrainSound();

		}
		else if (gameState == e_gameState.Paused) {
			
			PlayDefaultButtonSound();
			
			SetGameState(e_gameState.AboutToContinue);
			gameUI_game.SetPauseState(false);
			gameUI_pause.Hide();
		}
		else {
			Debug.LogError("This shouldn't happen");
		}
	}

	// // // // // // // // //
	
	public bool gameOverHaveSeenGameOverText{get;set;}

	// // // // // // // // //
	
	private void tutorialReset() {
		lastTutorialTrigger = null;
		tutorialTriggered = null;
		tutorialTriggeredGameAge = 0f;
	}

	/// <summary>
	/// Stores the trigger and the game time it was hit. tutorialUpdate shows it later, after any
	/// delay it needs.
	/// </summary>
	public void OnTutorialTriggered(TutorialTrigger tutorialTrigger) {
		
		if (isTutorial == false) { // shouldn't get triggered, but just in case
			Debug.Log("Ignoring tutorial trigger - not running tutorial");
			return;
		}
		
		tutorialTriggered = tutorialTrigger;
		tutorialTriggeredGameAge = gameAge;
	}
	
	/// <summary>
	/// Unfreezes time, which each tutorial dialog stopped, and hides the highlight.
	/// </summary>
	private void onTutorialDialogDismissed() {
		PlayDefaultButtonSound();
		
		Time.timeScale = 1f;
		tutorialHighlightUI.SetActive(false);
	}
	
	/// <summary>
	/// Counts the finished tutorial as a played game and saves. It then goes through GameOver_End,
	/// so its entry work runs, and straight to Loading for a fresh run.
	/// </summary>
	public void onTutorialCompleted() {
		PlayDefaultButtonSound();
		
		Time.timeScale = 1f;
		if (gameState == e_gameState.Playing) {
			tutorialHighlightUI.SetActive(false);
			lastTutorialTrigger = null;
			
			CLsaveData saveData = CLsaveData.GetInstance();
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordTutorialOutcome_Completed(distanceTravelledThisGame, saveData.controlMethod);
			saveData.RecordTutorialCompletion();
			saveData.ResetTutorialFails();
			
			saveData.totalGamesPlayed = saveData.totalGamesPlayed+1;
			
			saveData.Save();
			
			Game.GetInstance().SetGameState(e_gameState.GameOver_End);
			Game.GetInstance().SetGameState(e_gameState.Loading);
		}
	}
	
	/// <summary>
	/// handleTrainCrash already queued another tutorial start, so the reload that follows starts
	/// the tutorial again.
	/// </summary>
	private void onTutorialFailed() {
		PlayDefaultButtonSound();
		
		if (gameState == e_gameState.Playing) {
			tutorialHighlightUI.SetActive(false);
			lastTutorialTrigger = null;
			
			GetInstance().SetGameState(e_gameState.GameOver_End);
			GetInstance().SetGameState(e_gameState.Loading);
		}
	}
	
	// comes from the start screen logic, which doesn't know about other stuff...
	public void OnStartScreenTutorialFinished() {
		gameStateAge = 0f;
	}
	
	// // // // // // // // //	
	
	public bool TryToShowRatingDialog() {
		
		if (CLsaveData.GetInstance().ratingStatus == CLsaveData.e_ratingStatus.NotRated &&
			CLsaveData.GetInstance().numGamesSinceRatingStatusSet >= GameManager.GetInstance().ratingMinGames &&
			CLsaveData.GetInstance().totalDistanceTravelledForward >= GameManager.GetInstance().ratingMinTotalDistance &&
			CLsaveData.GetInstance().bestScore >= GameManager.GetInstance().ratingMinBestScore &&
			distanceTravelledThisGame >= GameManager.GetInstance().ratingMinScore &&
			CLsaveData.GetInstance().batterySaverEnabled == false &&
			QualitySettings.GetQualityLevel() > 0) {
			
			if (Application.internetReachability == NetworkReachability.NotReachable) { // don't want to show the dialog because they can't open the App store
				return false;
			}
			
			if (ratingDialogSound != null) {uiAudioSource.PlayOneShot(ratingDialogSound);}
			gameUI_dialogManager.ShowRatingDialog();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows at most one tip, checked in order: many disappointed passengers, none dropped off,
	/// then too few drop-offs. For example, 90 distance with 2 drop-offs is under 90/30 = 3, so the
	/// third tip shows if its wait has passed.
	/// </summary>
	public bool TryToShowTip() {
		
		bool showedTip = false;
		
		CLsaveData saveData = CLsaveData.GetInstance();
		
		if (passengersDroppedOffThisGame > 0 && passengersDisappointedThisGame >= 20 && passengersDisappointedThisGame > passengersDroppedOffThisGame && saveData.GetTimeSinceLastSeenTip(tipID_UpgradeTrainReminder) > timeBetweenTips_UpgradeTrainReminder) {
			gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.UpgradeTrainReminder"), LanguageManager.Instance.GetTextValue("Dialog.OK"), null);
			if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
			saveData.SetSeenTip(tipID_UpgradeTrainReminder);
			showedTip = true;
		}
		else if (distanceTravelledThisGame >= 80 && passengersDroppedOffThisGame == 0 && saveData.GetTimeSinceLastSeenTip(tipID_PickUpDropOffReminder) > timeBetweenTips_PickUpDropOffReminder) {
			gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.PickUpDropOffReminder"), LanguageManager.Instance.GetTextValue("Dialog.OK"), null);
			if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
			saveData.SetSeenTip(tipID_PickUpDropOffReminder);
			showedTip = true;
		}
		else if (distanceTravelledThisGame >= 80 && passengersDroppedOffThisGame < distanceTravelledThisGame/30 && saveData.GetTimeSinceLastSeenTip(tipID_DropOffMorePassengersReminder) > timeBetweenTips_DropOffMorePassengersReminder) {
			gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.DropOffMorePassengersReminder"), LanguageManager.Instance.GetTextValue("Dialog.OK"), null);
			if (tipDialogSound != null) {uiAudioSource.PlayOneShot(tipDialogSound);}
			saveData.SetSeenTip(tipID_DropOffMorePassengersReminder);
			showedTip = true;
		}
		else {
			Debug.Log("dropped off " + passengersDroppedOffThisGame + " characters in " + distanceTravelledThisGame + " distance");
		}
		
		return showedTip;
	}

	// // // // // // // // //

	public GroundData.GroundType GetCurrentGroundType() {
		return groundData.groundTypes[currentGroundType];
	}

	/// <summary>
	/// Queues the next start for chooseStartGroundType. Passing -1 clears the queue.
	/// </summary>
	public	void SetNextStartGroundType(int groundType, bool tutorial) {
		nextStartGroundType = groundType;
		nextTutorial = tutorial;
	}

	// // // // // // // // //

	private const int tipID_UpgradeTrainReminder = 100;
	private const int timeBetweenTips_UpgradeTrainReminder = 1800;
	
	private const int tipID_PickUpDropOffReminder = 101;
	private const int timeBetweenTips_PickUpDropOffReminder = 1800;
	
	private const int tipID_DropOffMorePassengersReminder = 102;
	private const int timeBetweenTips_DropOffMorePassengersReminder = 1800;
}
