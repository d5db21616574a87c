/*
 * Unity component that lets the scene drive the Game singleton: it forwards its own Start and
 * Update to Game's _Start and _Update. It also holds inspector data assets and test switches for
 * other code to read. Four audio flags (player sound setting, pause, ad, focus) are merged into
 * the global AudioListener state. An unlock ID becomes a newly owned and selected train when no
 * ground in the world already uses it, and reloading of friends' scores is throttled by elapsed
 * time.
 */
using UnityEngine;


public class GameManager : MonoBehaviour
{
	private static GameManager _instance = null;
	public bool forceStart = true;
	[Header("Testing")]
	public bool fastStart = false;
	public bool infiniteContinues = false;
	public bool alwaysGetFreeGift = false;
	public bool alwaysGetFreeSpin = false;
	public int forceStartGroundType;
	public bool showFakeFriendsScores = false;
	[Header("Constants")]
	public bool enableScreenShotSharing;
	public string shareURL = "http://www.game-share.example";
	public string iosAppID = "IOS_APP_ID";
	[Header("Data")]
    public TrainTypes trainTypes = null;
	public CharacterTypes characterTypes = null;
	public CLlongTermObjectives longTermObjectives = null;
	public CLfreeGifts freeGifts = null;
	public MissionsData missionData = null;
	public OpenDoorData opendoorData = null;
	public MapMissionData mapMissionData = null;
	public MapUnlockData mapUnlockData = null;
	public GroundData groundData = null;
	public GameOverGoData gameOverGoData=null;
	public IapAndroidData iapAndroidData;

	[Header("UI")]
	public UnityEngine.UI.CanvasScaler uiCanvasScaler;
	public int ratingMinTotalDistance = 1000;
	public int ratingMinBestScore = 100;
	public int ratingMinScore = 80;
	public int ratingMinGames = 10;

	private float timeLastLoadedFriendsScores = 0f;
	private bool soundEnabled = true;
	private bool adShowing = false;
	private bool gamePaused = false;
	private bool hasFocus = true;

	/// <summary>
	/// Finds the GameObject named "Game Manager" on the first call and caches its component, so
	/// later calls skip the scene search.
	/// </summary>
	public static GameManager GetInstance()
	{
		if (_instance == null) {
			_instance = GameObject.Find ("Game Manager").GetComponent<GameManager> ();
		}
		return _instance;
	}

	void Start ()
	{
		Game.GetInstance ()._Start ();
	}

	void Update ()
	{
		Game.GetInstance ()._Update ();
	}

	private void OnApplicationPause (bool paused)
	{
		Debug.Log ("OnApplicationPause: " + paused);
	}

	private void OnApplicationFocus (bool focused)
	{
		Debug.Log ("OnApplicationFocus: " + focused);
		Audio_SetApplicationFocus (focused);
	}

	public float GetGameDeltaTime ()
	{
		return Time.deltaTime;
	}

	/// <summary>
	/// Unscaled time keeps UI animating when Time.timeScale is lowered or zero, while
	/// GetGameDeltaTime follows the scale.
	/// </summary>
	public float GetUIDeltaTime ()
	{
		return Time.unscaledDeltaTime;
	}

	/// <summary>
	/// Any one of pause, ad or lost focus pauses the listener, and volume is reapplied only once
	/// all three are clear. Example: an ad ends while the player has sound off, so volume becomes 0
	/// and the listener unpauses.
	/// </summary>
	private void setAudioListenerState ()
	{
		if (gamePaused || adShowing || !hasFocus) {
			AudioListener.pause = true;
		} else {
			AudioListener.volume = (soundEnabled ? 1f : 0f);
			AudioListener.pause = false;
		}
	}

	/// <summary>
	/// Each setter stores its flag and then re-evaluates all four together, so the order in which
	/// the setters are called does not matter.
	/// </summary>
	public void Audio_SetApplicationFocus (bool _hasFocus)
	{
		hasFocus = _hasFocus;
		setAudioListenerState ();
	}

	public void Audio_SetAdShowing (bool _adShowing)
	{
		adShowing = _adShowing;
		setAudioListenerState ();
	}

	public void Audio_SetSoundEnabledByPlayer (bool _soundEnabled)
	{
		soundEnabled = _soundEnabled;
		setAudioListenerState ();
	}

	public void Audio_SetGamePaused (bool _gamePaused)
	{
		gamePaused = _gamePaused;
		setAudioListenerState ();
	}

	public void handleUnlocked (int unlockedID)
	{
		// An unlock ID already used by a ground in the world needs no train. Otherwise, a negative
		// result from GetTrainIDFromUnlockID means the ID unlocks no train.
		if (Game.GetInstance ().groundList.ContainsGroundWithUnlockID (unlockedID)) {
			// Already unlocked and in the world, nothing to do here
		} else {
            int trainToUnlock = trainTypes.GetTrainIDFromUnlockID(unlockedID);
            if (trainToUnlock >= 0)
            {
				Debug.Log("Just unlocked new train type " + trainToUnlock + " (unlockID " + unlockedID + ")");
				TrainTypes.TrainType trainType = trainTypes.GetTrainType (trainToUnlock);
				CLsaveData saveData = CLsaveData.GetInstance ();
				CLsaveData.OwnedTrain newTrain = saveData.AddOwnedTrain (trainType);
				// The new train becomes the current one right away, not just an owned one.
				saveData.SetCurrentTrain (newTrain);
			}
		}
	}

	public void ConsiderReloadingFriendsScores()
	{
		CLsaveData saveData = CLsaveData.GetInstance ();
		// Reloads once 900 seconds have passed since the last load, or after only 120 seconds when
		// the best score was set in the latest game. Example: 150 s after the last load, right
		// after a new best, it reloads; without a new best it waits until 900 s. The timer starts
		// at 0, so the first reload also needs at least 120 s.
		if (Time.timeSinceLevelLoad > timeLastLoadedFriendsScores + 900f || (Time.timeSinceLevelLoad > timeLastLoadedFriendsScores + 120f && saveData.totalGamesWhenBestScoreSet == saveData.totalGamesPlayed)) {
			Debug.Log ("Reloading friends scores");
			GetComponent<CLgameCenterManager> ().LoadFriendsScores ();
			timeLastLoadedFriendsScores = Time.timeSinceLevelLoad;
		}
	}

	public enum e_language{
		English,
		French,
		Italian,
		German,
		Spanish,
		Portuguese,
		Russian,
		Chinese_Simplified,
		Chinese_Traditional,
		Japanese,
		Korean
	}
}
