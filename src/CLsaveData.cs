/*
 * Keeps the player's progress, settings, purchase history and sale schedule in one Unity
 * component, and stores them in PlayerPrefs. On Start it calls Load; if any section is missing or
 * fails to parse, it deletes every PlayerPrefs key, calls Reset to build a default profile, and
 * calls Save to write it. Gameplay code changes state only in memory through the public methods,
 * so Save must run to persist anything. Many of those methods read achievement values before and
 * after a change and report progress only when a value rises. Collections are saved as
 * pipe-separated strings with a version tag first and an "x" marker last, and SetupSales reads the
 * purchase and seen-sale history to queue a flash sale and five regular sales.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// GetInstance finds this component on the object named "Game Manager", and
/// checkAchievementProgress expects AchievementTypes and CLgameCenterManager components on that
/// same GameObject.
/// </summary>
public class CLsaveData : MonoBehaviour {

	/// <summary>
	/// Saved as its integer value, so reordering or inserting members changes the meaning of
	/// ratings already stored.
	/// </summary>
	public enum e_ratingStatus
	{
		NotRated,
		Low_LeftFeedback,
		Low_NoFeedback,
		Medium,
		High_Rated,
		High_NotRated
	}
	
	/// <summary>
	/// Saved as an int only from save version 5; Load gives older saves Swipe.
	/// </summary>
	public enum e_controlMethod
	{
		Swipe,
		TurnButtons,
		ArrowButtons,
	}
	
	////////////
	// Keys for stored values
	////////////
	
	private const string KEY_Version = "ch";

	/// <summary>
	/// Save writes a random number from 10001 to 59998 under this key at the start of the main
	/// block.
	/// </summary>
	private const string KEY_CheckStart = "ci";	// checksum start

	/// <summary>
	/// Save writes endCS under this key after the main block, and Load rejects the whole save
	/// unless it reads back exactly that value.
	/// </summary>
	private const string KEY_CheckEnd = "cj";	// checksum end

	/// <summary>
	/// These short strings are the actual PlayerPrefs key names, so renaming one orphans data
	/// already saved under the old name. setLong and getLong also use each key with "1" and "2"
	/// appended, so a new key must not equal an existing key plus one of those digits.
	/// </summary>
	private const string KEY_TotalGamesPlayed  = "aa";
	private const string KEY_TotalTutorialCompletions  = "ab";
	private const string KEY_CurrentTutorialFails  = "co";
	private const string KEY_TutorialSkipped = "cq";

	private const string KEY_TotalDistanceTravelled = "ac";
	private const string KEY_TotalDistanceTravelledReverse = "ad";
	private const string KEY_TotalPassengersDroppedOff = "ae";
	private const string KEY_TotalPassengersDisappointed = "af";
	private const string KEY_BestScore = "ag";
	private const string KEY_TotalGamesWhenBestScoreSet = "ah";
	
	private const string KEY_Money = "ai";
	private const string KEY_TotalMoneyAddedFree = "aj";
	private const string KEY_TotalMoneyAddedFP = "ak";
	private const string KEY_TotalMoneyAddedSale = "al";
	private const string KEY_TotalMoneyRemoved = "am";

	private const string KEY_Spins = "an";
	private const string KEY_SpinsUsed = "ao";
	private const string KEY_PrizesWon = "ap";

	private const string KEY_Characters = "aq";
	
	private const string KEY_Trains = "ar";
	private const string KEY_CurrentTrain = "as";

	private const string KEY_Unlocks = "at";
	private const string KEY_CurrentUnlockID = "au";
	private const string KEY_CurrentUnlockProgress = "av";
	private const string KEY_LastGroundUnlockID = "aw";
	private const string KEY_TotalGamesWhenLastGroundUnlocked = "ax";
	
	private const string KEY_FreeGiftsCollected = "ay";
	private const string KEY_FreeGiftStartTime = "az";
	
	private const string KEY_ControlMethod = "cr";
	private const string KEY_BatterySaverEnabled = "ba";
	private const string KEY_SoundEnabled = "bb";
	private const string KEY_AdsEnabled = "bc";
	private const string KEY_NotificationsEnabled = "cp";

	private const string KEY_CoinDoublerOwned = "bd";
	private const string KEY_CoinTriplerOwned = "be";
	private const string KEY_DisableAdsOwned = "bf";
	private const string KEY_TemporaryCoinMultiplierActive = "bg";
	private const string KEY_TemporaryCoinMultiplierMultiple = "bh";
	private const string KEY_TemporaryCoinMultiplierEndTime = "bi";
	
	private const string KEY_RatingStatus = "bj";
	private const string KEY_NumGamesSinceRatingStatusSet = "bk";

	private const string KEY_RegisteredForNotifications = "bl";

	private const string KEY_LastAdShownTime = "bm";
	private const string KEY_NumAdSkipsSinceLastAdShown = "bn";

	private const string KEY_InstallTime = "bp";
	private const string KEY_TotalGameTime = "bq";
	private const string KEY_ScheduledSales = "br";
	private const string KEY_LastPurchaseTime_FP = "bs";
	private const string KEY_LastPurchaseTime_sale = "bt";
	private const string KEY_NumPurchases_FP = "bu";
	private const string KEY_NumPurchases_sale = "bv";
	private const string KEY_LastPurchaseWasSale = "bw";
	private const string KEY_LastPurchaseGameTime = "bx";
	private const string KEY_TotalGamesWhenLastSeenFlashSale = "by";
	private const string KEY_LastSeenFlashSaleStartTime = "bz";
	private const string KEY_LastSeenFlashSaleTime = "ca";
	private const string KEY_LastSeenFlashSaleGameTime = "cb";
	private const string KEY_NumFlashSalesSeen = "cc";
	private const string KEY_LastSeenSaleStartTime = "cd";
	private const string KEY_LastSeenSaleTime = "ce";
	private const string KEY_NumSalesSeen = "cf";

	private const string KEY_LastSeenTipTimes	= "cg";
	
	private const string KEY_PerfSettingsFrameRate = "ck";	// frame rate cap
	private const string KEY_PerfSettingsHalfRes = "cl";		// whether to render at half resolution
	private const string KEY_PerfSettingsQualityLevel = "cm";	// lighting quality level
	private const string KEY_PerfSettingsAntialiasing = "cn";	// whether to use anti-aliasing

	private const string KEY_TrySelectCharacterId = "cs";

	/// <summary>
	/// This key and every key after it are written after the end marker in Save, and Load reads
	/// them with defaults and no version check.
	/// </summary>
	private const string KEY_PreOpenTime = "da";  //game open time
	private const string KEY_OpenCount = "db";  //game  open count

	private const string Key_OpenBuyCount = "dc";//game  open  buy count

	private const string Key_ThreeDayMissionReward = "dd";  //whether has get reward
	private const string Key_YongjiuMissonReward = "de";  //whether has get reward
	private const string Key_MissonWuxian = "df";  //whether has get reward

	private const string Key_PreBuyThreeDayMissionReward = "dg";
	
	private const string Key_ZunguitequanGift = "dh";  //GiftZunguitequan
	
	private const string Key_XinshouGigt = "dj";  //whether show GiftXinshou

	private const string Key_HaohuaGigt = "dk";  //whether show GiftHaohua

	private const string Key_GanenGigt = "dl";  //whether show GiftGanen

	private const string Key_MeiriGigt = "dm";  //whether show GiftMeiri

	private const string Key_WangzheGigt = "dn";  //whether show GiftWangzhe

	private const string Key_ZhizunGigt = "do";  //whether show GiftZhizun

	private const string Key_ChaozhiGigt = "dp";  //whether show GiftChaozhi

	private const string Key_MeiriGiftBuyDayTime = "dq";  //GiftMeiri buyDayTime

	private const string Key_ZunguitequanGiftBuyDayTime = "dr";  //GiftZunguitequanBuyDayTime

	private const string Key_FuhuoRemainCount = "ds";  //the count of  fuhuo button can use

	private const string Key_OpenDoorDoubleRewardRemainCount = "dt";  // the count of  open door reward can double

	private const string Key_fengwujiutian = "dw";  // can get fengwujiutian

	/// <summary>
	/// Holds giftRecord verbatim; Load falls back to an empty string when the key is absent.
	/// </summary>
	private const string KEY_GiftBuyRecord = "ea";  // GiftBuyRecord

	////////////
	// Checksum values
	////////////

	private const int stringStartCS = 51773;
	private const int startCS = 51773;
	/// <summary>
	/// Written last in the main block by Save and compared by Load; changing it makes every
	/// existing save fail to load and be reset.
	/// </summary>
	private const int endCS = 457;

	////////////
	// Internal state
	////////////

	private static CLsaveData _instance;

	/// <summary>
	/// Passenger ID mapped to times picked up; saved as the "p" entries of the passenger string.
	/// </summary>
	private Dictionary<int,int> pickedUpPassengers;
	/// <summary>
	/// Holds each ID at most once, because both SetSeenCharacterInAlbum and the v3 parser check
	/// Contains before adding.
	/// </summary>
	private List<int> seenInAlbumPassengers;
	/// <summary>
	/// Unlock ID mapped to whether it is unlocked. An absent ID counts as locked everywhere except
	/// IsUnlocked(int), which treats ID 0 as unlocked.
	/// </summary>
	private Dictionary<int,bool> longTermUnlocks;
	/// <summary>
	/// Games-played count at the last ground unlock; GetNumGamesSinceLastGroundUnlocked subtracts
	/// it from totalGamesPlayed.
	/// </summary>
	private int totalGamesWhenLastGroundUnlocked;
	/// <summary>
	/// Timestamp of the last gift collection. It is 0 after Reset, so the first gift is available
	/// at once.
	/// </summary>
	private int freeGiftStartTime;
	/// <summary>
	/// Timestamp at which the temporary multiplier expires; read and cleared lazily by
	/// GetTemporaryCoinMultiplierTimeLeft.
	/// </summary>
	private int temporaryCoinMultiplierEndTime;

	// Which in-game tips the player has seen, and when they were shown
	private Dictionary<int,int> lastSeenTipTimes;

	private int _cs;

	////////////
	// Sale tuning
	////////////

	private static int kMinGamesPlayedForFlashSale = 3;
	private static int kMinBestScoreForFlashSale = 10;
	private static int kMinGamesPlayedSinceLastSeenFlashSale = 2;
	/// <summary>
	/// Real-time thresholds are compared with differences of CLutil timestamps, which the gift and
	/// multiplier code treats as seconds. Game-time thresholds are compared with whole seconds of
	/// totalGameTime.
	/// </summary>
	private static int kMinRealTimeBeforeFirstFlashSale = 900;
	private static int kMinGameTimeBeforeFirstFlashSale = 60;
	private static int kMinRealTimeSinceLastSeenFlashSale = 600;
	private static int kMinGameTimeSinceLastSeenFlashSale = 60;
	private static int kMinRealTimeSinceLastFullPricePurchase_FlashSale = 1800;
	private static int kMinGameTimeSinceLastFullPricePurchase_FlashSale = 120;
	private static int kMinRealTimeSinceLastSalePurchase_FlashSale = 1800;
	private static int kMinGameTimeSinceLastSalePurchase_FlashSale = 120;
	/// <summary>
	/// SetupSales picks among these with Random.Range(0,6): lengths 1 and 4 each have a 2 in 6
	/// chance, and lengths 2 and 3 each have 1 in 6.
	/// </summary>
	private static int kFlashSaleLength1 = 30;
	private static int kFlashSaleLength2 = 60;
	private static int kFlashSaleLength3 = 90;
	private static int kFlashSaleLength4 = 120;
	private static int kMinGamesPlayedForSale = 3;
	private static int kMinBestScoreForSale = 10;
	private static int kMinRealTimeBeforeFirstSale = 900;
	private static int kMinGameTimeBeforeFirstSale = 60;
	private static int kMinRealTimeSinceLastSeenSale = 600;
	private static int kMinRealTimeSinceLastFullPricePurchase = 1800;
	private static int kMinRealTimeSinceLastSalePurchase = 1800;
	/// <summary>
	/// One scheduling "day" is this many seconds, not a calendar day; the whole regular-sale
	/// calendar is measured in these units.
	/// </summary>
	private static int kSaleDayLength = 300;
	/// <summary>
	/// Up to kSaleDayVariance-1 seconds are subtracted from each sale's start, because the int
	/// overload of Random.Range excludes its upper bound.
	/// </summary>
	private static int kSaleDayVariance = 10;
	/// <summary>
	/// Base day offsets for the five regular sales; SetupSales adds a random spread of 0-2, 0-2,
	/// 0-7, 0-9 and 0-19 days to them.
	/// </summary>
	private static int kSaleDays1 = 3;
	private static int kSaleDays2 = 7;
	private static int kSaleDays3 = 15;
	private static int kSaleDays4 = 30;
	private static int kSaleDays5 = 60;
	/// <summary>
	/// Sale durations are kSaleHours1..4 multiplied by this, giving 60 to 240 seconds.
	/// </summary>
	private static int kSaleHourLength = 60;
	private static int kSaleHours1 = 1;
	private static int kSaleHours2 = 2;
	private static int kSaleHours3 = 3;
	private static int kSaleHours4 = 4;
	
	////////////
	// External access
	////////////

	public bool isUnlocked( CLlongTermObjectives.e_longTermRewardType rewardType )
	{
		// Returns false when the reward type is disabled in CLlongTermObjectives or its unlock ID
		// is not in the map. Unlike IsUnlocked(int), ID 0 gets no special treatment here.
		CLlongTermObjectives longTermObjectives = GameManager.GetInstance().longTermObjectives;
		if ( longTermObjectives.IsRewardTypeEnabled( rewardType ) )
		{
			int unlockID = longTermObjectives.GetUnlockIDForRewardType( rewardType );

			if (longTermUnlocks.ContainsKey(unlockID))
			{
				return longTermUnlocks[unlockID];
			}
		}
		
		return false;
	}
	
	public bool ShouldShowSkipTutorialButton()
	{
		// True only while the tutorial has never been completed, the player has failed it at least
		// three times, and it has not been skipped.
		return totalTutorialCompletions <= 0 && currentTutorialFails >= 3 && !tutorialSkipped;
	}
	
	public bool ShouldShowStartScreenButtons()
	{
		// Reset always gives one starter train, so a second train or at least one finished game
		// shows the buttons.
		return totalGamesPlayed >= 1 || ownedTrains.Count > 1;
	}
	
	/// <summary>
	/// Maps each achievement to the counter it measures. Several tiers share one counter, so the
	/// targets for the tiers live in AchievementTypes, not here.
	/// </summary>
	public int GetAchievementCurrentValue( AchievementTypes.e_achievement a )
	{
		switch ( a )
		{
		case AchievementTypes.e_achievement.TotalDistanceForward1000:
		case AchievementTypes.e_achievement.TotalDistanceForward10000:
		case AchievementTypes.e_achievement.TotalDistanceForward100000:
			return totalDistanceTravelledForward;
			
		case AchievementTypes.e_achievement.TotalDistanceReverse1000:
			return totalDistanceTravelledReverse;
			
		case AchievementTypes.e_achievement.NewBackgroundsUnlocked1:
		case AchievementTypes.e_achievement.NewBackgroundsUnlocked5:
		{
			// Counts the nine ground unlocks through isUnlocked, so a ground whose reward type is
			// disabled counts as not unlocked. The result ranges from 0 to 9.
			int count = 
				(isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Desert) ? 1 : 0) 
				+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Ice) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Mech) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Beach) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Medieval) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Military) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_City) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_Cave) ? 1 : 0)
					+ (isUnlocked(CLlongTermObjectives.e_longTermRewardType.Unlock_ToyTown) ? 1 : 0);
			return count;
		}
			
		case AchievementTypes.e_achievement.TrainsOwned2:
		case AchievementTypes.e_achievement.TrainsOwned5:
		case AchievementTypes.e_achievement.TrainsOwned10:
			return ownedTrains.Count;
			
		// A train counts as fully upgraded when CanAddCarriage is false, meaning it is at its
		// maximum carriage count.
		case AchievementTypes.e_achievement.FullyUpgradedTrains1:
		case AchievementTypes.e_achievement.FullyUpgradedTrains5:
		case AchievementTypes.e_achievement.FullyUpgradedTrains10:
		{
			int count = 0;
			foreach ( OwnedTrain ot in ownedTrains )
			{
				if ( !ot.CanAddCarriage() )
				{
					count++;
				}
			}
			return count;
		}

		case AchievementTypes.e_achievement.TotalPassengersDroppedOff50:
		case AchievementTypes.e_achievement.TotalPassengersDroppedOff500:
		case AchievementTypes.e_achievement.TotalPassengersDroppedOff5000:
			return totalPassengersDroppedOff;
			
		case AchievementTypes.e_achievement.TotalPassengersDisappointed1000:
			return totalPassengersDisappointed;
		
		// Uses each index into characterTypes as a passenger ID and counts the IDs dropped off at
		// least once.
		case AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff25:
		case AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff50:
		{
			CharacterTypes ct = GameManager.GetInstance().characterTypes;
			int count = 0;
			for ( int n = 0; n < ct.characterTypes.Length; ++n )
			{
				if ( GetPassengerTimesDroppedOff(n) > 0 )
				{
					count++;
				}
			}
			return count;
		}
			
		case AchievementTypes.e_achievement.GiftsOpened25:
		case AchievementTypes.e_achievement.GiftsOpened250:
			return numFreeGiftsCollected;			

		case AchievementTypes.e_achievement.PrizesWon50:
		case AchievementTypes.e_achievement.PrizesWon500:
			return prizesWon;
		
		// An achievement with no mapping logs an error and returns 0, so callers comparing before
		// and after values see no change and report nothing.
		default:
			Debug.LogError("This shouldn't happen");
			return 0;
		}
	}
	
	/// <summary>
	/// Reports only when the value rose, and it passes the raw counter (newVal), not a percentage,
	/// to CLgameCenterManager.
	/// </summary>
	private void checkAchievementProgress( AchievementTypes.e_achievement a, int oldVal, int newVal )
	{
		AchievementTypes.AchievementDef def = GetComponent<AchievementTypes>().GetAchievementDef(a);
		int targetVal = def.targetValue;
		if ( newVal > oldVal )
		{
			GetComponent<CLgameCenterManager>().ReportAchievementProgress(a, newVal);
		}
	}

	/// <summary>
	/// Looks up the object by name on the first call and caches the result in the static field, so
	/// a scene without an object named "Game Manager" fails here.
	/// </summary>
	public static CLsaveData GetInstance()
	{
		if(_instance == null)
		{
			_instance = GameObject.Find("Game Manager").GetComponent<CLsaveData>();
		}
		return _instance;
	}
	
	/// <summary>
	/// Unlike most counters, this has a public setter, so outside code can change it without going
	/// through RecordEndResult.
	/// </summary>
	public int totalGamesPlayed { get; set; }
	public int totalTutorialCompletions { get; private set; }
	public int currentTutorialFails { get; private set; }
	public bool tutorialSkipped { get; private set; }
	public int totalDistanceTravelledForward { get; private set; }
	public int totalDistanceTravelledReverse { get; private set; }
	public int totalPassengersDroppedOff { get; private set; }
	public int totalPassengersDisappointed { get; private set; }
	public int money { get; private set; }
	public int totalMoneyAddedFree { get; private set; }
	public int totalMoneyAddedFP { get; private set; }
	public int totalMoneyAddedSale { get; private set; }
	public int totalMoneyRemoved { get; private set; }
	public int spinsRemaining { get; private set; }
	public int spinsUsed { get; private set; }
	public int prizesWon { get; private set; }
	public int bestScore { get; private set; }
	public int totalGamesWhenBestScoreSet { get; private set; }
	public List<OwnedTrain> ownedTrains { get; private set; }
	public Dictionary<int,int> droppedOffPassengers { get; private set; }
	public int currentLongTermUnlockID { get; private set; }
	public int currentLongTermUnlockProgress { get; private set; }
	public int lastGroundUnlockID { get; private set; }
	public int numFreeGiftsCollected { get; private set; }
	public e_controlMethod controlMethod { get; private set; }
	public bool batterySaverEnabled { get; private set; }
	public bool soundEnabled { get; private set; }
	public bool adsEnabled { get; private set; }
	public bool notificationsEnabled { get; private set; }
	public bool coinDoublerOwned { get; private set; }
	public bool coinTriplerOwned { get; private set; }
	public bool disableAdsOwned { get; private set; }
	public bool temporaryCoinMultiplierActive { get; private set; }
	public int temporaryCoinMultiplierMultiple { get; private set; }
	public e_ratingStatus ratingStatus { get; private set; }
	public int numGamesSinceRatingStatusSet { get; private set; }
	public bool haveRegisteredForNotifications { get; private set; }
	public int lastAdShownTime { get; private set; }
	public int numAdSkipsSinceLastAdShown { get; private set; }
	/// <summary>
	/// Reset sets -1, and Load uses -1 when the key is missing.
	/// </summary>
	public int trySelectCharaterId { get; set; }
	public int preOpenTime {get; set;}  //game open  time,  count in second
	public int openCount { get; set; }
	public int openBuyCount{ get; set; }  // open  and buy item  statistics
	public bool buyThreeDayMissonReward{ get; set; }  //whether has get three  day Mission  reward
	public bool yongjiuMissonReward{get;set;}   //whether has yongjiu  reward
	public bool missionWuxian{get;set;}
	public bool zunguitequanGift{get;set;}
	public bool fengwujiutian{get;set;}
	public bool xinshouGigt{ get;set;} // whether show Giftxinshou
	public bool haohuaGigt{get;set;}
	public bool ganenGigt{get;set;}
	public bool meiriGigt{get;set;}
	public bool wangzheGigt{get;set;}
	public bool zhizunGigt{get;set;}
	public bool chaozhiGigt{get;set;}
	public int meiriGiftBuyDayTime{get;set;}
	public int zunguitequanGiftBuyDayTime{ get; set; }
	public int fuhuoRemainCount{ get; set; }
	public int openDoorDoubleRewardRemainCount { get; set; }
	public int preBuyThreedayMissionRewardTime { get; set; }
	public string giftRecord { get; set; }

	////////////
	// Shop state
	////////////
	
	public int installTime { get; private set; } // Timestamp of first launch

	/// <summary>
	/// Accumulated as a float but saved and loaded as whole seconds, so fractions are dropped on
	/// each save and load.
	/// </summary>
	public float totalGameTime { get; private set; } // Total time spent playing the game (seconds)

	// Details of scheduled sales
	public List<SaleDetails> scheduledSales { get; private set; }
	/// <summary>
	/// A value type, so GetSaleTimeRemaining and the foreach loops work on copies. Changing a
	/// returned copy does not change scheduledSales.
	/// </summary>
	public struct SaleDetails {
		public int startTime;
		public int endTime;
		public bool flashSale;
	}

	/// <summary>
	/// Purchase timestamps stay 0 until the first purchase of that kind; SetupSales uses the larger
	/// of the two as the last purchase time.
	/// </summary>
	public int lastPurchaseTime_FP { get; private set; }
	public int lastPurchaseTime_sale { get; private set; }
	public int numPurchases_FP { get; private set; }		// Total number of purchases made at full price
	public int numPurchases_sale { get; private set; }		// Total number of purchases made at sale price
	public bool lastPurchaseWasSale { get; private set; }	// Whether the last purchase was made at sale price
	public int lastPurchaseGameTime { get; private set; }	// Total game time when the last purchase was made

	public int totalGamesWhenLastSeenFlashSale { get; private set; }	// To measure how long it has been since the set saw the flash sale
	
	public int lastSeenFlashSaleStartTime { get; private set; }	// Time the last seen flash sale started
	public int lastSeenFlashSaleTime { get; private set; }			// Timestamp when the user last saw a flash sale
	public int lastSeenFlashSaleGameTime { get; private set; }		// Time into the game that the flash sale was last seen
	public int numFlashSalesSeen { get; private set; }				// The number of different flash sales the user has seen

	public int lastSeenSaleStartTime { get; private set; }	// Time the last seen sale started
	public int lastSeenSaleTime { get; private set; }		// Timestamp when the user last saw a sale
	public int numSalesSeen { get; private set; }			// The number of different sales the user has seen

	public int perfSettingsFrameRate { get; private set; }
	public bool perfSettingsHalfRes { get; private set; }
	public int perfSettingsQualityLevel { get; private set; }
	public bool perfSettingsAntialiasing { get; private set; }

	public OwnedTrain currentTrain { get; private set; }

	////////////
	// Functions
	////////////

	void Start()
	{
		// Load returns at the first failure and leaves fields partly assigned. DeleteAll followed
		// by Reset and Save replaces that partial state, and Reset must come before Save because
		// Save reads currentTrain.trainType.
		if ( !Load() )
		{
			Debug.LogWarning("Load failed - resetting");
			PlayerPrefs.DeleteAll();
			Reset();
			Save();
		}
		else
		{
			Debug.Log("Load succeeded");
		}
		// Runs on both paths so the audio system matches the loaded or default sound flag.
		GameManager.GetInstance().Audio_SetSoundEnabledByPlayer(soundEnabled);
	}

	/// <summary>
	/// Reset does not assign the properties that Save writes after the end marker, such as open
	/// counts and gift flags; they keep whatever values they already had in memory.
	/// </summary>
	public void Reset()
	{
		totalGamesPlayed = 0;
		totalTutorialCompletions = 0;
		currentTutorialFails = 0;
		tutorialSkipped = false;
		totalDistanceTravelledForward = 0;
		totalDistanceTravelledReverse = 0;
		totalPassengersDroppedOff = 0;
		totalPassengersDisappointed = 0;
		// A new profile starts with 100 money, and this start amount is not counted in
		// totalMoneyAddedFree.
		money = 100;
		totalMoneyAddedFree = 0;
		totalMoneyAddedFP = 0;
		totalMoneyAddedSale = 0;
		totalMoneyRemoved = 0;
		spinsRemaining = 0;
		spinsUsed = 0;
		prizesWon = 0;
		bestScore = 0;
		totalGamesWhenBestScoreSet = 0;
		// The list must exist before AddOwnedTrain, which reads ownedTrains.Count for achievements
		// and then appends to it.
		ownedTrains = new List<OwnedTrain>(10);
		pickedUpPassengers = new Dictionary<int,int>(10);
		droppedOffPassengers = new Dictionary<int,int>(10);
		seenInAlbumPassengers = new List<int>(10);
		// The first entry of trainTypes is the starter train. Adding it reports TrainsOwned
		// progress from 0 to 1 through checkAchievementProgress.
		AddOwnedTrain( GameManager.GetInstance().trainTypes.trainTypes[0] );
		SetCurrentTrain( ownedTrains[0] );
		longTermUnlocks = new Dictionary<int,bool>(20);
		// longTermUnlocks is created on the line before because GetFirstNotUnlockedUnlockID reads
		// it. With an empty map this picks the first enabled objective.
		currentLongTermUnlockID = GetFirstNotUnlockedUnlockID();
		currentLongTermUnlockProgress = 0;
		lastGroundUnlockID = 0;
		totalGamesWhenLastGroundUnlocked = 0;
		numFreeGiftsCollected = 0;
		freeGiftStartTime = 0;
		controlMethod = e_controlMethod.Swipe;
		batterySaverEnabled = false;
		soundEnabled = true;
		adsEnabled = true;
		notificationsEnabled = true;
		coinDoublerOwned = false;
		coinTriplerOwned = false;
		disableAdsOwned = false;
		temporaryCoinMultiplierActive = false;
		temporaryCoinMultiplierMultiple = 1;
		temporaryCoinMultiplierEndTime = 0;
		ratingStatus = e_ratingStatus.NotRated;
		numGamesSinceRatingStatusSet = 0;
		haveRegisteredForNotifications = false;
		lastAdShownTime = 0;
		numAdSkipsSinceLastAdShown = 0;
		trySelectCharaterId = -1;
		installTime = CLutil.GetCurrentTimestamp();
		totalGameTime = 0.0f;
		scheduledSales = new List<SaleDetails>(10);
		lastPurchaseTime_FP = 0;
		lastPurchaseTime_sale = 0;
		numPurchases_FP = 0;
		numPurchases_sale = 0;
		lastPurchaseWasSale = false;
		lastPurchaseGameTime = 0;
		totalGamesWhenLastSeenFlashSale = 0;
		lastSeenFlashSaleStartTime = 0;
		lastSeenFlashSaleTime = 0;
		lastSeenFlashSaleGameTime = 0;
		numFlashSalesSeen = 0;
		lastSeenSaleStartTime = 0;
		lastSeenSaleTime = 0;
		numSalesSeen = 0;
		lastSeenTipTimes = new Dictionary<int,int>(10);
		perfSettingsFrameRate = 0;
		perfSettingsHalfRes = false;
		perfSettingsQualityLevel = 0;
		perfSettingsAntialiasing = false;
		// The companion CLsaveData_tw store is reset at the same time so both stay in step.
		CLsaveData_tw.Instance.Reset();
	}
	
	public void IncrementTotalGameTime( float dt )
	{
		totalGameTime += dt;
	}
	
	/// <summary>
	/// free takes priority over sale, and with both false the call counts as a full-price purchase.
	/// For example, AddMoney(500, false, true) adds 500 to money and totalMoneyAddedSale,
	/// increments numPurchases_sale, and records the time with lastPurchaseWasSale set to true.
	/// SetupSales reads these fields for its cooldowns.
	/// </summary>
	public void AddMoney( int m, bool free, bool sale )
	{
		money += m;
		
		if (free)
		{
			totalMoneyAddedFree += m;
		}
		else if (sale)
		{
			totalMoneyAddedSale += m;
			
			numPurchases_sale += 1;
			lastPurchaseTime_sale = CLutil.GetCurrentTimestamp();
			
			lastPurchaseGameTime = (int)totalGameTime;
			lastPurchaseWasSale = true;
		}
		else
		{
			totalMoneyAddedFP += m;
			
			numPurchases_FP += 1;
			lastPurchaseTime_FP = CLutil.GetCurrentTimestamp();
			
			lastPurchaseGameTime = (int)totalGameTime;
			lastPurchaseWasSale = false;
		}
	}
	
	/// <summary>
	/// Adds one to both the picked-up and dropped-off counts for the ID, without the achievement
	/// reporting that RecordEndResult does.
	/// </summary>
	public void AddCharacter( int itemId )
	{
		if ( pickedUpPassengers.ContainsKey(itemId) )
		{
			pickedUpPassengers[itemId]++;
		}
		else 
		{
			pickedUpPassengers.Add(itemId, 1);
		}
		
		if ( droppedOffPassengers.ContainsKey(itemId) )
		{
			droppedOffPassengers[itemId]++;
		}
		else 
		{
			droppedOffPassengers.Add(itemId, 1);
		}
	}
	
	/// <summary>
	/// Adds a new entry even when that train type is already owned; use GetOwnedTrain or
	/// TrainisOwend first to avoid duplicates.
	/// </summary>
	public OwnedTrain AddOwnedTrain( int itemId )
	{
		return AddOwnedTrain( GameManager.GetInstance().trainTypes.GetTrainTypeByItemId(itemId) );
	}
	
	/// <summary>
	/// Never takes the balance below zero. With money 30, RemoveMoney(50) removes 30, leaves 0, and
	/// adds 30 to totalMoneyRemoved.
	/// </summary>
	public void RemoveMoney( int m )
	{
		int removed = Mathf.Min( money, m );
		money -= removed;
		totalMoneyRemoved += removed;
	}
	
	public void AddSpin()
	{
		spinsRemaining++;
	}
	
	/// <summary>
	/// spinsUsed always increments, while spinsRemaining stops at 0.
	/// </summary>
	public void IncrementSpinsUsedAndRemoveSpin()
	{
		spinsUsed++;
		spinsRemaining = Mathf.Max(spinsRemaining - 1, 0);
	}
	
	/// <summary>
	/// Reads through GetPassengerTimesPickedUp so an unseen ID starts from 0 instead of throwing
	/// KeyNotFoundException.
	/// </summary>
	public void IncrementPassengerTimesPickedUp( int passengerID )
	{
		pickedUpPassengers[passengerID] = GetPassengerTimesPickedUp(passengerID) + 1;
	}
	
	public int GetPassengerTimesPickedUp( int passengerID )
	{
		return pickedUpPassengers.ContainsKey(passengerID) ? pickedUpPassengers[passengerID] : 0;
	}
	
	public void IncrementPassengerTimesDroppedOff( int passengerID )
	{
		droppedOffPassengers[passengerID] = GetPassengerTimesDroppedOff(passengerID) + 1;
	}
	
	public int GetPassengerTimesDroppedOff( int passengerID )
	{
		return droppedOffPassengers.ContainsKey(passengerID) ? droppedOffPassengers[passengerID] : 0;
	}
	
	/// <summary>
	/// ID 0 counts as unlocked when absent, which matches GetFirstNotUnlockedUnlockID returning 0
	/// once everything is unlocked.
	/// </summary>
	public bool IsUnlocked( int unlockID )
	{
		if (longTermUnlocks.ContainsKey(unlockID))
		{
			return longTermUnlocks[unlockID];
		}
		else
		{
			return (unlockID == 0);
		}
	}

	/// <summary>
	/// Recomputed from totalGamesPlayed on each call; RecordGroundUnlocked moves the baseline.
	/// </summary>
	public int GetNumGamesSinceLastGroundUnlocked()
	{
		return totalGamesPlayed - totalGamesWhenLastGroundUnlocked;
	}
	
	public void SetControlMethod( e_controlMethod val )
	{
		controlMethod = val;
	}
	
	public void SetBatterySaverEnabled( bool val )
	{
		batterySaverEnabled = val;
	}
	
	/// <summary>
	/// Also applies the setting to audio at once instead of waiting for the next Start.
	/// </summary>
	public void SetSoundEnabled( bool val )
	{
		soundEnabled = val;
		GameManager.GetInstance().Audio_SetSoundEnabledByPlayer(soundEnabled);
	}
	
	public void SetAdsEnabled( bool val )
	{
		adsEnabled = val;
	}
	
	public void SetNotificationsEnabled( bool val )
	{
		notificationsEnabled = val;
	}

	public void SetCoinDoublerOwned( bool val )
	{
		coinDoublerOwned = val;
	}
	
	public void SetCoinTriplerOwned( bool val )
	{
		coinTriplerOwned = val;
	}
	
	public void SetDisableAdsOwned( bool val )
	{
		disableAdsOwned = val;
	}
	
	/// <summary>
	/// Restarts the game counter that RecordEndResult increments each game.
	/// </summary>
	public void SetRatingStatus( e_ratingStatus val )
	{
		ratingStatus = val;
		numGamesSinceRatingStatusSet = 0;
	}
	
	public void SetRegisteredForNotifications( bool val )
	{
		haveRegisteredForNotifications = val;
	}
	
	
	/// <summary>
	/// Counts distinct passengers belonging to the map (as listed by mapUnlockData with false as
	/// the second argument) that were dropped off at least once, not the total number of drop-offs.
	/// </summary>
	public int GetDroppedOffPassengerInGround( int groundId )
	{

		int count = 0;
		int[] itemList = GameManager.GetInstance().mapUnlockData.GetMapAllPassengers( groundId, false );
	    for ( int i=0; i< itemList.Length; ++i )
		{
			if ( GetPassengerTimesDroppedOff(itemList[i]) > 0 )
			{
				count++;
			}
		}
	
		return count;
	}

	// Updates temporary multiplier based on current time and returns time remaining (in seconds) or 0 if multiplier wasn't active
	public int GetTemporaryCoinMultiplierTimeLeft()
	{
		// Has a side effect: once expired it clears the active flag. With an end time of 1000 it
		// returns 60 at 940, and at 1000 it clears the flag and returns 0.
		int current = CLutil.GetCurrentTimestamp();
		if ( current >= temporaryCoinMultiplierEndTime )
		{
			temporaryCoinMultiplierActive = false;
		}
		return temporaryCoinMultiplierActive ? (temporaryCoinMultiplierEndTime - current) : 0;
	}
	
	// Sets multiplier for given number of seconds. If a multiplier is already active, a lower new multiplier is ignored; otherwise the new multiplier is used and the end time is extended if later
	public void SetTemporaryCoinMultiplier( int multiplier, int seconds )
	{
		// Example: with x2 active until 1200 and now at 1000, a call of (3, 100) switches to x3
		// and keeps the end at max(1100, 1200) = 1200. A (2, 500) call while x3 is active returns
		// at once, while an equal multiplier can extend the end time.
		int currentTime = CLutil.GetCurrentTimestamp();
		if ( temporaryCoinMultiplierActive )
		{
			// A lower multiplier never replaces an active higher one
			if ( temporaryCoinMultiplierMultiple > multiplier )
			{
				return;
			}
			temporaryCoinMultiplierMultiple = multiplier;
			temporaryCoinMultiplierEndTime = Mathf.Max( currentTime + seconds, temporaryCoinMultiplierEndTime ); 
		}
		else
		{
			temporaryCoinMultiplierMultiple = multiplier;
			temporaryCoinMultiplierEndTime = currentTime + seconds;
			temporaryCoinMultiplierActive = true;
		}
	}
	
	/// <summary>
	/// Takes the largest applicable multiplier instead of multiplying them together, so a doubler
	/// plus a temporary x3 gives 3. It also calls GetTemporaryCoinMultiplierTimeLeft, which may
	/// clear an expired multiplier.
	/// </summary>
	public int GetCoinMultiplier()
	{
		int m = 1;
		if ( coinDoublerOwned )
		{
			m = Mathf.Max(m, 2);
		}
		if ( coinTriplerOwned )
		{
			m = Mathf.Max(m, 3);
		}
		if ( GetTemporaryCoinMultiplierTimeLeft() > 0 )
		{
			m = Mathf.Max(m, temporaryCoinMultiplierMultiple);
		}
		return m;
	}

	/// <summary>
	/// Counts distinct IDs with an entry, including any loaded with a count of 0.
	/// </summary>
	public int GetNumDroppedOffPassengers()
	{
		return droppedOffPassengers.Count;
	}

	/// <summary>
	/// Scans the whole dictionary and calls List.Contains for each entry, so the cost grows with
	/// both collection sizes.
	/// </summary>
	public int GetNumUnseenDroppedOffPassengers()
	{
		int count = 0;
		foreach ( KeyValuePair<int, int> pair in droppedOffPassengers )
		{
			int charID = pair.Key;
			int timesDroppedOff = pair.Value;
			if ( timesDroppedOff > 0 && !seenInAlbumPassengers.Contains(charID) )
			{
				count++;
			}
		}
		return count;		
	}

	public bool HaveSeenCharacterInAlbum( int characterID )
	{
		return seenInAlbumPassengers.Contains(characterID);
	}

	public void SetSeenCharacterInAlbum( int characterID )
	{
		if ( !seenInAlbumPassengers.Contains(characterID) )
		{
			seenInAlbumPassengers.Add(characterID);
		}
	}

	public void SetCurrentTrain( OwnedTrain t )
	{
		currentTrain = t;
	}


	/// <summary>
	/// Matches on the train type's unlockID, not on trainID.
	/// </summary>
	public bool TrainisOwend(int unlockId)
	{
		foreach (var trainDetail in ownedTrains)
		{
			if(trainDetail.trainType.unlockID == unlockId)
				return true;
		}
		return false;
	}

	public int GetNumOwnedTrain()
	{
		return ownedTrains.Count;
	}

	/// <summary>
	/// Adds up purchased carriages across all owned trains; starting carriages are not included.
	/// </summary>
	public int GetLevelUpNumAllTrain()
	{
		int extraCarriageCount = 0;
		foreach (var trainDetail in ownedTrains)
		{
			extraCarriageCount = extraCarriageCount + trainDetail.extraCarriages;
		}
		return extraCarriageCount;
	}

	/// <summary>
	/// Compares train types by reference and returns the first match, or null when the type is not
	/// owned.
	/// </summary>
	public OwnedTrain GetOwnedTrain( TrainTypes.TrainType trainType )
	{
		foreach ( OwnedTrain t in ownedTrains )
		{
			if ( t.trainType == trainType )
			{
				return t;
			}
		}
		return null;
	}

	/// <summary>
	/// Every TrainsOwned tier reads ownedTrains.Count, so each tier reports the new count once the
	/// train is added. The new train has no wear and a timestamp of 0, and it does not become
	/// currentTrain.
	/// </summary>
	public OwnedTrain AddOwnedTrain( TrainTypes.TrainType trainType )
	{
		int curAchievement2Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.TrainsOwned2 );
		int curAchievement5Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.TrainsOwned5 );
		int curAchievement10Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.TrainsOwned10 );
		
		OwnedTrain lt = new OwnedTrain();
		lt.trainType = trainType;
		lt.extraCarriages = 0;
		lt.totalDistanceTravelledSinceRefuel = 0;
		lt.totalDistanceTravelledSinceRepair = 0;
		lt.lastJourneyEndTimestamp = 0;	// 1/1/1970
		ownedTrains.Add(lt);
		
		int newAchievement2Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.TrainsOwned2 );
		int newAchievement5Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.TrainsOwned5 );
		int newAchievement10Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.TrainsOwned10 );
		
		checkAchievementProgress( AchievementTypes.e_achievement.TrainsOwned2, curAchievement2Trains, newAchievement2Trains );
		checkAchievementProgress( AchievementTypes.e_achievement.TrainsOwned5, curAchievement5Trains, newAchievement5Trains );
		checkAchievementProgress( AchievementTypes.e_achievement.TrainsOwned10, curAchievement10Trains, newAchievement10Trains );
		
		return lt;
	}
	
	/// <summary>
	/// The carriage is added only while the train is under its maximum; nothing here charges money.
	/// Reaching the maximum raises the fully-upgraded count by one for all three tiers.
	/// </summary>
	public void AddCarriage( OwnedTrain train )
	{
		int curAchievement = GetAchievementCurrentValue( AchievementTypes.e_achievement.FullyUpgradedTrains1 );
		int curAchievementWith5Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.FullyUpgradedTrains5 );
		int curAchievementWith10Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.FullyUpgradedTrains10 );
		
		if ( train.CanAddCarriage() )
		{
			train.extraCarriages++;
		}
		
		int newAchievement = GetAchievementCurrentValue( AchievementTypes.e_achievement.FullyUpgradedTrains1 );
		int newAchievementWith5Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.FullyUpgradedTrains5 );
		int newAchievementWith10Trains = GetAchievementCurrentValue( AchievementTypes.e_achievement.FullyUpgradedTrains10 );
		
		checkAchievementProgress( AchievementTypes.e_achievement.FullyUpgradedTrains1, curAchievement, newAchievement );
		checkAchievementProgress( AchievementTypes.e_achievement.FullyUpgradedTrains5, curAchievementWith5Trains, newAchievementWith5Trains );
		checkAchievementProgress( AchievementTypes.e_achievement.FullyUpgradedTrains10, curAchievementWith10Trains, newAchievementWith10Trains );
	}
	
	/// <summary>
	/// Resets only the distance; lastJourneyEndTimestamp is left alone, so the free-refuel timer is
	/// unaffected.
	/// </summary>
	public void Refuel( OwnedTrain train )
	{
		train.totalDistanceTravelledSinceRefuel = 0;
	}

	public void Repair( OwnedTrain train )
	{
		train.totalDistanceTravelledSinceRepair = 0;
	}
	
	// Returns the time until the next train is automatically refuelled, considering only trains that are out of fuel
	public int GetTimeToNextTrainRefuelled( out OwnedTrain ownedTrain )
	{
		// Only trains at 0% fuel take part, and with none it returns 99999999 with ownedTrain
		// null. GetFuelPercentage refills a train whose timer has expired, so this scan can refill
		// trains as a side effect.
		ownedTrain = null;
		int timeToNextTrList = 99999999;	// Initial value so all trains are "later" than this

		foreach ( OwnedTrain ot in ownedTrains )
		{
			int fuelAmount = ot.GetFuelPercentage();
			if ( fuelAmount <= 0 )
			{
				int timeToNextTrain = ot.GetTimeToFreeRefuel();
				if ( timeToNextTrain < timeToNextTrList )
				{
					ownedTrain = ot;
					timeToNextTrList = timeToNextTrain;
				}
			}
		}
		return timeToNextTrList;
	}

	// Returns the time until the next train is automatically repaired, considering only trains that need repair
	public int GetTimeToNextTrainRepaired( out OwnedTrain ownedTrain )
	{
		// Same selection as GetTimeToNextTrainRefuelled, using repair state, and
		// GetRepairPercentage can likewise reset trains whose timer expired.
		ownedTrain = null;
		int timeToNextTrList = 99999999;	// Initial value so all trains are "later" than this

		foreach ( OwnedTrain ot in ownedTrains )
		{
			int repairAmount = ot.GetRepairPercentage();
			if ( repairAmount <= 0 )
			{
				int timeToNextTrain = ot.GetTimeToFreeRepair();
				if ( timeToNextTrain < timeToNextTrList )
				{
					ownedTrain = ot;
					timeToNextTrList = timeToNextTrain;
				}
			}
		}
		return timeToNextTrList;
	}

	public void RecordTutorialCompletion()
	{
		totalTutorialCompletions++;
	}

	public void ResetTutorialFails()
	{
		currentTutorialFails = 0;
	}

	public void RecordTutorialFail()
	{
		currentTutorialFails++;
	}

	public void RecordTutorialSkipped()
	{
		tutorialSkipped = true;
	}
	
	/// <summary>
	/// Unseen tips read as time 0, so GetTimeSinceLastSeenTip returns the full current timestamp
	/// for them, which exceeds any practical cooldown.
	/// </summary>
	private int getLastSeenTipTime( int tipID )
	{
		if ( lastSeenTipTimes.ContainsKey(tipID) )
		{
			return lastSeenTipTimes[tipID];
		}
		else
		{
			return 0;
		}
	}
	
	public bool HaveSeenTip( int tipID )
	{
		return lastSeenTipTimes.ContainsKey(tipID);
	}
	
	
	public int GetTimeSinceLastSeenTip( int tipID )
	{
		int currentTime = CLutil.GetCurrentTimestamp();
		int lastSeenTipTime = getLastSeenTipTime( tipID );
		return currentTime - lastSeenTipTime;
	}

	public void SetSeenTip( int tipID )
	{
		// Overwrites any earlier time, so a tip's cooldown restarts each time it is shown.
		lastSeenTipTimes[tipID] = CLutil.GetCurrentTimestamp();
	}
	
	public void SetPerfSettings( int frameRate, bool halfRes, int qualityLevel, bool antialiasing )
	{
		perfSettingsFrameRate = frameRate;
		perfSettingsHalfRes = halfRes;
		perfSettingsQualityLevel = qualityLevel;
		perfSettingsAntialiasing = antialiasing;
	}
	
	/// <summary>
	/// Before values are read first, the counters are updated, and then after values are read, so
	/// each achievement is reported only when its counter went up during this game.
	/// </summary>
	public void RecordEndResult(int distanceTravelled, int distanceReversed, int passengersDroppedOff, int passengersDisappointed )
	{
		int curAchievement1000m = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceForward1000 );
		int curAchievement10000m = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceForward10000 );
		int curAchievement100000m = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceForward100000 );
		int curAchievementReverse = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceReverse1000 );
		int curAchievement50 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDroppedOff50 );
		int curAchievement500 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDroppedOff500 );
		int curAchievement5000 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDroppedOff5000 );
		int curAchievementDisappointed = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDisappointed1000 );
		// These before values come from Game's start-of-game snapshot instead of the current
		// count, so passengers added to droppedOffPassengers during the run still show as a rise
		// here.
		int curAchievementDifferentPassengersDroppedOff25 = Game.GetInstance().startOfGame_TotalDifferentPassengersDroppedOff25;
		int curAchievementDifferentPassengersDroppedOff50 = Game.GetInstance().startOfGame_TotalDifferentPassengersDroppedOff50;
		
		// Incremented before the best-score check so totalGamesWhenBestScoreSet records this
		// game's number: after 9 games, a new best in the tenth stores 10.
		totalGamesPlayed += 1 ;
		totalPassengersDroppedOff += passengersDroppedOff;
		totalPassengersDisappointed += passengersDisappointed;
		numGamesSinceRatingStatusSet += 1;
		totalDistanceTravelledForward += distanceTravelled;
		totalDistanceTravelledReverse += distanceReversed;
		// Only a strictly higher distance replaces the best, so a tie keeps the earlier game
		// count.
		if ( distanceTravelled > bestScore )
		{
			bestScore = distanceTravelled;
			totalGamesWhenBestScoreSet = totalGamesPlayed;
		}

		// Only the current train takes wear, and it must not be null. Forward distance alone
		// counts toward fuel and repair.
		currentTrain.totalDistanceTravelledSinceRefuel += distanceTravelled;
		currentTrain.totalDistanceTravelledSinceRepair += distanceTravelled;
		// This timestamp starts the free refuel and repair countdowns in OwnedTrain.
		currentTrain.lastJourneyEndTimestamp = CLutil.GetCurrentTimestamp();
		
		// AchievementTracking		
		int newAchievement1000m = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceForward1000 );
		int newAchievement10000m = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceForward10000 );
		int newAchievement100000m = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceForward100000 );
		int newAchievementReverse = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDistanceReverse1000 );
		checkAchievementProgress(AchievementTypes.e_achievement.TotalDistanceForward1000, curAchievement1000m, newAchievement1000m);
		checkAchievementProgress(AchievementTypes.e_achievement.TotalDistanceForward10000, curAchievement10000m, newAchievement10000m);
		checkAchievementProgress(AchievementTypes.e_achievement.TotalDistanceForward100000, curAchievement100000m, newAchievement100000m);
		checkAchievementProgress(AchievementTypes.e_achievement.TotalDistanceReverse1000, curAchievementReverse, newAchievementReverse);
		
		int newAchievement50 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDroppedOff50 );
		int newAchievement500 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDroppedOff500 );
		int newAchievement5000 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDroppedOff5000 );;
		checkAchievementProgress(AchievementTypes.e_achievement.TotalPassengersDroppedOff50, curAchievement50, newAchievement50);
		checkAchievementProgress(AchievementTypes.e_achievement.TotalPassengersDroppedOff500, curAchievement500, newAchievement500);
		checkAchievementProgress(AchievementTypes.e_achievement.TotalPassengersDroppedOff5000, curAchievement5000, newAchievement5000);
		
		int newAchievementDisappointed = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalPassengersDisappointed1000 );
		checkAchievementProgress(AchievementTypes.e_achievement.TotalPassengersDisappointed1000, curAchievementDisappointed, newAchievementDisappointed);

		int newAchievementDifferentPassengersDroppedOff25 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff25 );
		int newAchievementDifferentPassengersDroppedOff50 = GetAchievementCurrentValue( AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff50 );
		checkAchievementProgress(AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff25, curAchievementDifferentPassengersDroppedOff25, newAchievementDifferentPassengersDroppedOff25);
		checkAchievementProgress(AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff50, curAchievementDifferentPassengersDroppedOff50, newAchievementDifferentPassengersDroppedOff50);
	}
	
	public void RecordAdShown()
	{
		lastAdShownTime = CLutil.GetCurrentTimestamp();
		numAdSkipsSinceLastAdShown = 0;
	}
	
	public void RecordAdSkipped()
	{
		numAdSkipsSinceLastAdShown++;
	}
	
	public void Debug_ForceSetFuelLevel( int val )
	{
		Debug.Log("Debug_ForceSetFuelLevel: " + val);
		currentTrain.lastJourneyEndTimestamp = CLutil.GetCurrentTimestamp();
		// Example: with distanceBeforeRefuel 400 and val 25, distance since refuel becomes
		// round(400*75/100) = 300, and GetFuelPercentage then gives 25. The timestamp set on the
		// line before restarts the free-refuel countdown.
		currentTrain.totalDistanceTravelledSinceRefuel = Mathf.RoundToInt(currentTrain.trainType.distanceBeforeRefuel * (100 - val) / 100.0f);
	}
	
	public void Debug_ForceSetRepairLevel( int val )
	{
		Debug.Log("Debug_ForceSetRepairLevel: " + val);
		currentTrain.lastJourneyEndTimestamp = CLutil.GetCurrentTimestamp();
		currentTrain.totalDistanceTravelledSinceRepair = Mathf.RoundToInt(currentTrain.trainType.distanceBeforeRepair * (100 - val) / 100.0f);
	}
	
	/// <summary>
	/// Walks objectives in array order and returns the first enabled one whose ID is not marked
	/// true. The result 0 means everything enabled is unlocked, and IsUnlocked treats 0 as
	/// unlocked.
	/// </summary>
	public int GetFirstNotUnlockedUnlockID()
	{
		CLlongTermObjectives lto = GameManager.GetInstance().longTermObjectives;
		CLlongTermObjectives.LongTermObjective[] objectives = lto.longTermObjectives;
		
		for ( int i = 0; i < objectives.Length; i++ )
		{
			if ( objectives[i].enabled )	// This is included for debug purposes
			{
				int unlockID = objectives[i].unlockID;
				
				// Note that ignoring objectives having passengersRequired == 0 (i.e. unlocked) isn't necessary as we're only looking for non-unlocked IDs, and a ground is either unlocked or not from the start  
				if ( !longTermUnlocks.ContainsKey(unlockID) || !longTermUnlocks[unlockID] )
				{
					return unlockID;
				}
			}
		}
		
		// Everything is unlocked
		return 0;
	}
	
	/// <summary>
	/// Example: with 50 required, progress 45 and 10 dropped off, progress clamps to 50, which
	/// unlocks the objective; the 5 extra passengers are not carried to the next objective. A
	/// negative count can lower progress but not below 0.
	/// </summary>
	public bool ProcessUnlocks( int passengersDroppedOff, out int unlockedID )
	{
		CLlongTermObjectives.LongTermObjective objective = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID(currentLongTermUnlockID);
		if ( objective != null )
		{
			// The upper clamp makes the equality test below match exactly when the requirement is
			// reached or passed.
			currentLongTermUnlockProgress = Mathf.Clamp(currentLongTermUnlockProgress + passengersDroppedOff, 0, objective.passengersRequired);
			if ( currentLongTermUnlockProgress == objective.passengersRequired )
			{
				// Unlocked! Excitement!
				
				// Capture initial states
				int curAchievement1 = GetAchievementCurrentValue(AchievementTypes.e_achievement.NewBackgroundsUnlocked1);
				int curAchievement5 = GetAchievementCurrentValue(AchievementTypes.e_achievement.NewBackgroundsUnlocked5);
				
				// Update State
				longTermUnlocks[currentLongTermUnlockID] = true;
				// Only ground reward types update lastGroundUnlockID and the games-since-ground
				// counter; other reward types just set the map entry.
				switch ( objective.rewardType )
				{
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Medieval:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Beach:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Military:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_City:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Cave:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_ToyTown:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Desert:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Ice:
					case CLlongTermObjectives.e_longTermRewardType.Unlock_Mech:
						Debug.Log("Unlocked ground unlock ID " + currentLongTermUnlockID + " when " + totalGamesPlayed + " games played");
						RecordGroundUnlocked( currentLongTermUnlockID );
						break;
				}

				// Return info
				unlockedID = currentLongTermUnlockID;
				
				// Automatically progress to next
				currentLongTermUnlockID = GetFirstNotUnlockedUnlockID();
				// The next target is chosen after the current ID was marked true, so
				// GetFirstNotUnlockedUnlockID cannot return the same ID again.
				currentLongTermUnlockProgress = 0;

				// Achievement Reporting
				int newAchievement1 = GetAchievementCurrentValue(AchievementTypes.e_achievement.NewBackgroundsUnlocked1);
				int newAchievement5 = GetAchievementCurrentValue(AchievementTypes.e_achievement.NewBackgroundsUnlocked5);
				checkAchievementProgress( AchievementTypes.e_achievement.NewBackgroundsUnlocked1, curAchievement1, newAchievement1 );
				checkAchievementProgress( AchievementTypes.e_achievement.NewBackgroundsUnlocked5, curAchievement5, newAchievement5 );

				return true;
			}
		}
		else
		{
			// With no objective for the current ID (for example 0, or an ID no longer defined), it
			// re-selects a target and drops this call's passengers.
			currentLongTermUnlockID = GetFirstNotUnlockedUnlockID();
			currentLongTermUnlockProgress = 0;
		}
		
		unlockedID = 0;
		return false;
	}
	
	/// <summary>
	/// Moves to a new target only when the unlocked ID is the current one; otherwise progress
	/// toward the current target is kept.
	/// </summary>
	public void Unlock( int unlockID )
	{
		Debug.Log("UNLOCKING " + unlockID);
		longTermUnlocks[unlockID] = true;
		
		if ( unlockID == currentLongTermUnlockID )
		{
			currentLongTermUnlockID = GetFirstNotUnlockedUnlockID();
			currentLongTermUnlockProgress = 0;
		}
	}
	
	// Returns time in seconds
	private int getFreeGiftNumSeconds( int freeGiftNum )
	{
		// The wait depends on how many gifts were already collected, so gift 0 is free at once and
		// every gift from the eighth on waits 6 hours.
		switch ( freeGiftNum )
		{
		case 0:
			return 0;
		case 1:
			return 5 * 60;			// 5 mins
		case 2:
			return 15 * 60;			// 15 mins
		case 3:
			return 30 * 60;			// 30 mins
		case 4:
			return 1 * 60 * 60;		// 1 hour
		case 5:
			return 2 * 60 * 60;		// 2 hours
		case 6:
			return 3 * 60 * 60;		// 3 hours
		case 7:
			return 4 * 60 * 60;		// 4 hours
		default:
			return 6 * 60 * 60;		// 6 hours
		}
	}
	
	/// <summary>
	/// Example: after 2 gifts (a 15-minute wait) and 600 seconds since the last collection, 900 -
	/// 600 = 300 seconds remain. The result is clamped between 0 and 23:59:00.
	/// </summary>
	public int GetTimeToFreeGift()
	{
		int timeSinceLastGift = CLutil.GetCurrentTimestamp() - freeGiftStartTime;
		int timeToGift = getFreeGiftNumSeconds(numFreeGiftsCollected) - timeSinceLastGift;
		
		return Mathf.Clamp( timeToGift, 0, (23 * 60 * 60 + 59*60) ); //23:59:00
	}
	
	/// <summary>
	/// Both the counter and the start time change, so the next wait is measured from now using the
	/// next tier.
	/// </summary>
	public void RecordCollectFreeGift()
	{
		int curAchievement25 = GetAchievementCurrentValue( AchievementTypes.e_achievement.GiftsOpened25 );
		int curAchievement250 = GetAchievementCurrentValue( AchievementTypes.e_achievement.GiftsOpened250 );
		
		numFreeGiftsCollected += 1;
		freeGiftStartTime = CLutil.GetCurrentTimestamp();
		
		int newAchievement25 = GetAchievementCurrentValue( AchievementTypes.e_achievement.GiftsOpened25 );
		int newAchievement250 = GetAchievementCurrentValue( AchievementTypes.e_achievement.GiftsOpened250 );
		checkAchievementProgress( AchievementTypes.e_achievement.GiftsOpened25, curAchievement25, newAchievement25 );
		checkAchievementProgress( AchievementTypes.e_achievement.GiftsOpened250, curAchievement250, newAchievement250 );
	}
	
	public void IncrementPrizesWon()
	{
		int curAchievement50 = GetAchievementCurrentValue( AchievementTypes.e_achievement.PrizesWon50 );
		int curAchievement500 = GetAchievementCurrentValue( AchievementTypes.e_achievement.PrizesWon500 );	

		prizesWon += 1;

		int newAchievement50 = GetAchievementCurrentValue( AchievementTypes.e_achievement.PrizesWon50 );
		int newAchievement500 = GetAchievementCurrentValue( AchievementTypes.e_achievement.PrizesWon500 );
		checkAchievementProgress( AchievementTypes.e_achievement.PrizesWon50, curAchievement50, newAchievement50 );
		checkAchievementProgress( AchievementTypes.e_achievement.PrizesWon500, curAchievement500, newAchievement500 );
	}
	
	/// <summary>
	/// The lastGroundUnlockID value and the game count stored here are both saved, so the spacing
	/// survives restarts.
	/// </summary>
	public void RecordGroundUnlocked( int unlockID )
	{
		lastGroundUnlockID = unlockID;
		totalGamesWhenLastGroundUnlocked = totalGamesPlayed;
	}
	
	/// <summary>
	/// Only sales strictly in the future count, so a sale starting this second is left out; 9999999
	/// means nothing is upcoming.
	/// </summary>
	public int GetNextSaleStartTime()
	{
		int currentTime = CLutil.GetCurrentTimestamp();
		int bestTimeUntil = 9999999;
		foreach (SaleDetails sale in scheduledSales)
		{
			int timeUntil = sale.startTime - currentTime;
			if ( timeUntil > 0 && timeUntil < bestTimeUntil )
			{
				bestTimeUntil = timeUntil;
			}
		}
		return bestTimeUntil;
	}
	
	/// <summary>
	/// Among sales that have started, picks the one with the most time left, so ended sales
	/// (remaining time 0 or less) never win. With none active it returns 0, and the details are
	/// zeroed with flashSale false.
	/// </summary>
	public int GetSaleTimeRemaining( out SaleDetails bestSaleDetails )
	{
		int currentTime = CLutil.GetCurrentTimestamp();
		int bestTimeRemaining = 0;
		
		bestSaleDetails.startTime = 0;
		bestSaleDetails.endTime = 0;
		bestSaleDetails.flashSale = false;
		
		foreach (SaleDetails sale in scheduledSales)
		{
			if ( sale.startTime <= currentTime )
			{
				int timeRemaining = sale.endTime - currentTime;
				if ( timeRemaining > bestTimeRemaining )
				{
					bestTimeRemaining = timeRemaining;
					bestSaleDetails = sale;
				}
			}
		}
		
		return bestTimeRemaining;
	}
	
	public int GetNumSales()
	{
		return scheduledSales.Count;
	}
	
	public void ClearAllSales()
	{
		scheduledSales.Clear();
	}
	
	/// <summary>
	/// Appends without ordering, merging or validation; SetupSales calls it for both flash and
	/// regular sales.
	/// </summary>
	public void AddSale( int startTime, int endTime, bool flashSale )
	{
		SaleDetails sd;
		sd.startTime = startTime;
		sd.endTime = endTime;
		sd.flashSale = flashSale;
		scheduledSales.Add( sd );
	}
	
	// Returns true if this is a sale the player hasn't seen before
	public bool RecordSaleSeen( int saleStartTime, bool flashSale )
	{
		// A sale is new only when its start time differs from the last one seen of the same kind,
		// so seeing the same flash sale twice counts once. Flash sales also update the game,
		// real-time and game-time marks that the flash cooldown uses.
		int currentTime = CLutil.GetCurrentTimestamp();
		bool newSale = false;
		if ( flashSale )
		{
			if ( saleStartTime != lastSeenFlashSaleStartTime )
			{
				lastSeenFlashSaleStartTime = saleStartTime;
				numFlashSalesSeen++;
				newSale = true;
			}
			
			totalGamesWhenLastSeenFlashSale = totalGamesPlayed;
			lastSeenFlashSaleTime = currentTime;
			lastSeenFlashSaleGameTime = (int)totalGameTime;
		}
		else
		{
			if ( saleStartTime != lastSeenSaleStartTime )
			{
				lastSeenSaleStartTime = saleStartTime;
				numSalesSeen++;
				newSale = true;
			}
			
			lastSeenSaleTime = currentTime;
		}
		return newSale;
	}
	
	/// <summary>
	/// Any running sale, flash or regular, makes this return early and keeps the schedule.
	/// Otherwise the old schedule is discarded and rebuilt from the current history.
	/// </summary>
	public void SetupSales()
	{
		// Note this doesn't modify last flash sale seen if one is still active - that's handled where we record a sale the user has seen
		SaleDetails bestFlashSale;
		if ( GetSaleTimeRemaining( out bestFlashSale ) > 0 )
		{
			// There's still a valid flash sale remaining - so no chance of getting a new one
			return;
		}

		ClearAllSales();
		
		// Flash Sales
		int currentTime = CLutil.GetCurrentTimestamp();
		// havePurchased selects which cooldown rules apply below.
		bool havePurchased = (numPurchases_FP + numPurchases_sale) > 0;
		int realTimeSinceInstall = currentTime - installTime;
		int gameTimeTotal = (int)totalGameTime;
		int realTimeSinceLastPurchase = currentTime - Mathf.Max( lastPurchaseTime_FP, lastPurchaseTime_sale );	// Either means nothing if never purchased
		int numGamesSinceLastSeenFlashSale = totalGamesPlayed - totalGamesWhenLastSeenFlashSale;
		int realTimeSinceLastSeenFlashSale = currentTime - lastSeenFlashSaleTime;
		int gameTimeSinceLastSeenFlashSale = gameTimeTotal - lastSeenFlashSaleGameTime;
		int gameTimeSinceLastPurchase = gameTimeTotal - lastPurchaseGameTime;
		// Example: with best score 12, 5 games played and the last flash sale seen at game 2, the
		// counts are 12 ≥ 10, 5 ≥ 3 and 3 ≥ 2, so the cooldown checks run.
		if ( bestScore >= kMinBestScoreForFlashSale &&
			totalGamesPlayed >= kMinGamesPlayedForFlashSale &&
			numGamesSinceLastSeenFlashSale >= kMinGamesPlayedSinceLastSeenFlashSale )
		{
			bool cooldownOver = false;
			// The first flash sale waits on install age and total play time; later ones wait on
			// time since the last flash sale seen, in both real time and game time.
			if ( numFlashSalesSeen == 0 )
			{
				if ( realTimeSinceInstall >= kMinRealTimeBeforeFirstFlashSale && gameTimeTotal >= kMinGameTimeBeforeFirstFlashSale )
				{
					cooldownOver = true;
				}
			}
			else if ( numFlashSalesSeen > 0 )
			{
				if ( realTimeSinceLastSeenFlashSale >= kMinRealTimeSinceLastSeenFlashSale && gameTimeSinceLastSeenFlashSale >= kMinGameTimeSinceLastSeenFlashSale )
				{
					cooldownOver = true;
				}
			}
			
			// The purchase cooldown depends on whether the last purchase was at sale price, and
			// players who never purchased skip it. Example: after a full-price purchase 2000
			// seconds and 150 game seconds ago, 2000 ≥ 1800 and 150 ≥ 120 pass.
			if ( cooldownOver &&
				((havePurchased && lastPurchaseWasSale && realTimeSinceLastPurchase >= kMinRealTimeSinceLastSalePurchase_FlashSale && gameTimeSinceLastPurchase >= kMinGameTimeSinceLastSalePurchase_FlashSale) ||
				(havePurchased && !lastPurchaseWasSale && realTimeSinceLastPurchase >= kMinRealTimeSinceLastFullPricePurchase_FlashSale && gameTimeSinceLastPurchase >= kMinGameTimeSinceLastFullPricePurchase_FlashSale) ||
					!havePurchased) )
			{
				int flashSaleLength;
				// The int overload returns 0 to 5, giving the weighting described for the length
				// constants.
				switch ( Random.Range(0,6) )
				{
				case 0:
				case 1:
					flashSaleLength = kFlashSaleLength1;
					break;
				case 2:
					flashSaleLength = kFlashSaleLength2;
					break;
				case 3:
					flashSaleLength = kFlashSaleLength3;
					break;
				case 4:
				case 5:
				default:
					flashSaleLength = kFlashSaleLength4;
					break;
				}
				// Flash sales start now, so GetSaleTimeRemaining reports them at once.
				AddSale( currentTime, currentTime + flashSaleLength, true );
			}
		}

		// Regular Sales
		int realTimeSinceLastSeenSale = currentTime - lastSeenSaleTime;
		// Regular sales share the score and game-count gate with flash sales but are checked
		// independently, so one call can queue both kinds.
		if ( bestScore >= kMinBestScoreForSale &&
			totalGamesPlayed >= kMinGamesPlayedForSale )
		{
			// Before any sale has been seen, 60 seconds of play are also required; after that this
			// check always passes.
			if ( (numSalesSeen == 0 && gameTimeTotal >= kMinGameTimeBeforeFirstSale ) ||
				numSalesSeen > 0 )
			{
				// Can't get a sale if we've seen one too recently
				int minimumRealCounterValue = 0;
				// Collects the longest wait still owed by any rule, never below 0. Example: no
				// sales seen and installed 300 seconds ago gives 900 - 300 = 600, and a full-price
				// purchase 1000 seconds ago gives 1800 - 1000 = 800, so the value is 800.
				if ( numSalesSeen == 0 )
				{
					minimumRealCounterValue = Mathf.Max( minimumRealCounterValue, kMinRealTimeBeforeFirstSale - realTimeSinceInstall );
				}
				if ( numSalesSeen > 0 )
				{
					minimumRealCounterValue = Mathf.Max( minimumRealCounterValue, kMinRealTimeSinceLastSeenSale - realTimeSinceLastSeenSale );
				}
				if ( havePurchased )
				{
					if ( lastPurchaseWasSale )
					{
						minimumRealCounterValue = Mathf.Max( minimumRealCounterValue, kMinRealTimeSinceLastSalePurchase - realTimeSinceLastPurchase );
					}
					else
					{
						minimumRealCounterValue = Mathf.Max( minimumRealCounterValue, kMinRealTimeSinceLastFullPricePurchase - realTimeSinceLastPurchase );
					}
				}
				// Integer division: 800 / 300 + 1 = 3 days, and a value of 0 still gives 1 day.
				int initialNumDays = minimumRealCounterValue / kSaleDayLength + 1;	// +1 to round up to the next whole day

				// Set up the next 5 sales
				for ( int n = 0; n < 5; n++ )
				{
					// Example for the first sale with initialNumDays 3: 3 + 3 + (0..2) gives 6 to
					// 8 days, so it starts 6*300 - (0..9) = 1791 to 1800 seconds from now.
					int numDaysUntil;
					switch ( n )
					{
					case 0:
						numDaysUntil = initialNumDays + kSaleDays1 + Random.Range(0,3);
						break;
					case 1:
						numDaysUntil = initialNumDays + kSaleDays2 + Random.Range(0,3);
						break;
					case 2:
						numDaysUntil = initialNumDays + kSaleDays3 + Random.Range(0,8);
						break;
					case 3:
						numDaysUntil = initialNumDays + kSaleDays4 + Random.Range(0,10);
						break;
					case 4:
					default:
						numDaysUntil = initialNumDays + kSaleDays5 + Random.Range(0,20);
						break;
					}
					
					int secondsUntil;
					// Stagger them so they can't land at the same time
					secondsUntil = numDaysUntil * kSaleDayLength - Random.Range(0,kSaleDayVariance);

					// Start time relates to 'now'
					int startTime = currentTime + secondsUntil;

					int saleTimeLength;
					// Picks 1 to 4 hour units with equal chance.
					switch ( Random.Range(0,4) )
					{
					case 0:
						saleTimeLength = kSaleHours1;
						break;
					case 1:
						saleTimeLength = kSaleHours2;
						break;
					case 2:
						saleTimeLength = kSaleHours3;
						break;
					case 3:
					default:
						saleTimeLength = kSaleHours4;
						break;
					}
					// With kSaleHourLength 60, sales last 60, 120, 180 or 240 seconds.
					int saleTimeLengthSeconds = saleTimeLength * kSaleHourLength;
					
					AddSale( startTime, startTime + saleTimeLengthSeconds, false );
				}
			}
		}
	}
    
	////////////
	// Saving and loading
	////////////
	
	protected bool getBool(string key, bool defaultValue)
	{
		// The value is held in bit 7 of the stored number
		return (getShort(key, defaultValue ? 128 : 0) & 128) != 0;
	}
	
	/// <summary>
	/// Reads the raw int, without getBool's bit test or getLong's two halves.
	/// </summary>
	protected int getInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
		
	}
	
	/// <summary>
	/// Despite the name, it returns the stored int as is, with no 16-bit limit.
	/// </summary>
	protected int getShort(string key, int defaultValue)
	{
		if ( PlayerPrefs.HasKey(key) )
		{
			int val = PlayerPrefs.GetInt(key);
			return val;
		}
		
		return defaultValue;
	}
	
	/// <summary>
	/// Both halves must exist, otherwise the default is returned. Example: high 1 and low 34464
	/// give 65536 + 34464 = 100000, and -1 (stored as high -1 and low 65535) gives -65536 + 65535 =
	/// -1.
	/// </summary>
	protected int getLong(string key, int defaultValue)
	{
		string keyHigh = key + "1";
		string keyLow = key + "2";
		if ( PlayerPrefs.HasKey(keyHigh) && PlayerPrefs.HasKey(keyLow) )
		{
			int high = getShort(keyHigh, 0 );
			int low = getShort(keyLow, 0 );
			return high * 65536 + low;
		}
		
		return defaultValue;
	}
	
	protected string getString(string key, string defaultValue)
	{
		if ( PlayerPrefs.HasKey(key) )
		{
			string val = PlayerPrefs.GetString(key);
			return val;
		}
		
		return defaultValue;
	}
	
	/// <summary>
	/// Example: for true with a random value of 300, bit 7 is already clear, so 300 + 128 = 428 is
	/// stored, and getBool reads 428 &amp; 128 = 128 as true.
	/// </summary>
	protected void setBool(string key, bool value)
	{
		// Stores the value in bit 7 of a random number
		int val = ((Random.Range(0,65535)) & ~128) + (value ? 128 : 0);
		// The stored number changes on every save even when the flag does not.
		setShort(key, val);
	}
	
	protected void setShort(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}
	
	/// <summary>
	/// Splits with an arithmetic shift and a mask, so getLong can rebuild any int, negative ones
	/// included: 100000 becomes high 1 and low 34464.
	/// </summary>
	protected void setLong(string key, int value)
	{
		if ( value < -2147483647 || value > 2147483647 )
		{
			Debug.LogError("value out of range");
		}	
		setShort(key + "1", value >> 16);
		setShort(key + "2", value & 65535 );
	}
	
	protected void setString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}
	
	/// <summary>
	/// Writes the version, the start key, the main block, the end marker and the extra keys, then
	/// the companion store and a PlayerPrefs flush. currentTrain must be set, and the method always
	/// returns true.
	/// </summary>
	public bool Save()
	{
		// Must stay within the 1 to 5 range that Load accepts, and a bump needs matching version
		// checks in Load.
		PlayerPrefs.SetInt(KEY_Version, 5);

		// start of checksum area
		int startCS = Random.Range(10001, 59999);
		_cs = stringStartCS;
		// The value written here is the random local from the line above, not a constant.
		setShort(KEY_CheckStart, startCS);
		_cs = startCS;
		
		// Each value keeps the same get/set pairing in Load (Long, Short, Bool, String); reading a
		// setLong key with getShort finds nothing under the bare key.
		setLong(KEY_TotalGamesPlayed, totalGamesPlayed);
		setShort(KEY_TotalTutorialCompletions, totalTutorialCompletions);
		setShort(KEY_CurrentTutorialFails, currentTutorialFails);
		setBool(KEY_TutorialSkipped, tutorialSkipped);
		setLong(KEY_TotalDistanceTravelled, totalDistanceTravelledForward);
		setLong(KEY_TotalDistanceTravelledReverse, totalDistanceTravelledReverse);
		setLong(KEY_TotalPassengersDroppedOff, totalPassengersDroppedOff);
		setLong(KEY_TotalPassengersDisappointed, totalPassengersDisappointed);
		setLong(KEY_BestScore, bestScore);
		setLong(KEY_TotalGamesWhenBestScoreSet, totalGamesWhenBestScoreSet);
		setLong(KEY_Money, money );
		setLong(KEY_TotalMoneyAddedFree, totalMoneyAddedFree );
		setLong(KEY_TotalMoneyAddedFP, totalMoneyAddedFP );
		setLong(KEY_TotalMoneyAddedSale, totalMoneyAddedSale );
		setLong(KEY_TotalMoneyRemoved, totalMoneyRemoved );
		setLong(KEY_Spins, spinsRemaining );
		setLong(KEY_SpinsUsed, spinsUsed );
		setLong(KEY_PrizesWon, prizesWon );
		setString(KEY_Characters, serializePassengers() );
		setString(KEY_Trains, serializeTrains() );
		// The current train is saved by trainID, and Load looks for an owned train with that ID,
		// failing when none is found.
		setShort(KEY_CurrentTrain, currentTrain.trainType.trainID );
		setString(KEY_Unlocks, serializeUnlocks() );
		setShort(KEY_CurrentUnlockID, currentLongTermUnlockID );
		setLong(KEY_CurrentUnlockProgress, currentLongTermUnlockProgress );
		setShort(KEY_LastGroundUnlockID, lastGroundUnlockID );
		setLong(KEY_TotalGamesWhenLastGroundUnlocked, totalGamesWhenLastGroundUnlocked );
		setShort(KEY_FreeGiftsCollected, numFreeGiftsCollected );
		setLong(KEY_FreeGiftStartTime, freeGiftStartTime );
		setShort(KEY_ControlMethod, (int)controlMethod );
		setBool(KEY_BatterySaverEnabled, batterySaverEnabled );
		setBool(KEY_SoundEnabled, soundEnabled );
		setBool(KEY_AdsEnabled, adsEnabled );
		setBool(KEY_NotificationsEnabled, notificationsEnabled );
		setBool(KEY_CoinDoublerOwned, coinDoublerOwned );
		setBool(KEY_CoinTriplerOwned, coinTriplerOwned );
		setBool(KEY_DisableAdsOwned, disableAdsOwned );
		setBool(KEY_TemporaryCoinMultiplierActive, temporaryCoinMultiplierActive );
		setShort(KEY_TemporaryCoinMultiplierMultiple, temporaryCoinMultiplierMultiple );
		setLong(KEY_TemporaryCoinMultiplierEndTime, temporaryCoinMultiplierEndTime );
		setShort(KEY_RatingStatus, (int)ratingStatus );
		setLong(KEY_NumGamesSinceRatingStatusSet, numGamesSinceRatingStatusSet );
		setBool(KEY_RegisteredForNotifications, haveRegisteredForNotifications );
		setLong(KEY_LastAdShownTime, lastAdShownTime );
		setShort(KEY_NumAdSkipsSinceLastAdShown, numAdSkipsSinceLastAdShown );
		setLong(KEY_InstallTime, installTime );
		// totalGameTime is stored truncated to whole seconds.
		setLong(KEY_TotalGameTime, (int)totalGameTime );
		setString(KEY_ScheduledSales, serializeSales() );
		setLong(KEY_LastPurchaseTime_FP, lastPurchaseTime_FP );
		setLong(KEY_LastPurchaseTime_sale, lastPurchaseTime_sale );
		setShort(KEY_NumPurchases_FP, numPurchases_FP );
		setShort(KEY_NumPurchases_sale, numPurchases_sale );
		setBool(KEY_LastPurchaseWasSale, lastPurchaseWasSale );
		setLong(KEY_LastPurchaseGameTime, lastPurchaseGameTime );
		setLong(KEY_TotalGamesWhenLastSeenFlashSale, totalGamesWhenLastSeenFlashSale );
		setLong(KEY_LastSeenFlashSaleStartTime, lastSeenFlashSaleStartTime );
		setLong(KEY_LastSeenFlashSaleTime, lastSeenFlashSaleTime );
		setLong(KEY_LastSeenFlashSaleGameTime, lastSeenFlashSaleGameTime );
		setShort(KEY_NumFlashSalesSeen, numFlashSalesSeen );
		setLong(KEY_LastSeenSaleStartTime, lastSeenSaleStartTime );
		setLong(KEY_LastSeenSaleTime, lastSeenSaleTime );
		setShort(KEY_NumSalesSeen, numSalesSeen );
		setString(KEY_LastSeenTipTimes, serializeLastSeenTipTimes() );
		setShort( KEY_PerfSettingsFrameRate, perfSettingsFrameRate );
		setBool( KEY_PerfSettingsHalfRes, perfSettingsHalfRes );
		setShort( KEY_PerfSettingsQualityLevel, perfSettingsQualityLevel );
		setBool( KEY_PerfSettingsAntialiasing, perfSettingsAntialiasing );
		
		// end of checksum area
		setShort(KEY_CheckEnd, endCS);

		//preopen time 
		setLong(KEY_TrySelectCharacterId,trySelectCharaterId);
		// These keys are written after the end marker, so a save with them missing still passes
		// Load's end check and gets their defaults.
		setLong(KEY_PreOpenTime, preOpenTime );
		setLong(KEY_OpenCount, openCount );
		setLong(Key_OpenBuyCount, openBuyCount);
		setBool(Key_ThreeDayMissionReward,buyThreeDayMissonReward);
		setBool(Key_YongjiuMissonReward, yongjiuMissonReward);
		setBool(Key_MissonWuxian,missionWuxian);
		setBool(Key_ZunguitequanGift,zunguitequanGift);
		setBool(Key_XinshouGigt,xinshouGigt);
		setBool(Key_HaohuaGigt,haohuaGigt);
		setBool(Key_GanenGigt,ganenGigt);
		setBool(Key_MeiriGigt,meiriGigt);
		setBool(Key_WangzheGigt,wangzheGigt);
		setBool(Key_ZhizunGigt,zhizunGigt);
		setBool(Key_ChaozhiGigt,chaozhiGigt);
		setLong(Key_MeiriGiftBuyDayTime,meiriGiftBuyDayTime);
		setLong(Key_ZunguitequanGiftBuyDayTime,zunguitequanGiftBuyDayTime);
		setLong(Key_PreBuyThreeDayMissionReward,preBuyThreedayMissionRewardTime);
		setLong(Key_FuhuoRemainCount,fuhuoRemainCount);
		setLong(Key_OpenDoorDoubleRewardRemainCount,openDoorDoubleRewardRemainCount);
		setBool(Key_fengwujiutian,fengwujiutian);
		setString(KEY_GiftBuyRecord,giftRecord);

        // The companion store saves before the flush on the next line.
        CLsaveData_tw.Instance.Save();
		// PlayerPrefs.Save writes the values set above to disk.
		PlayerPrefs.Save();
		
		return true;
	}
	
	/// <summary>
	/// Returns false at the first problem and leaves earlier fields already assigned; Start then
	/// resets everything. On a fresh install the version key is missing and reads as 0, so the
	/// reset path runs.
	/// </summary>
	public bool Load()
	{
		// Check version
		int version = PlayerPrefs.GetInt(KEY_Version, 0);
		// Only versions 1 to 5 are accepted, and a save written by a newer format also fails and
		// is reset.
		if ( version < 1 || version > 5 )
		{
			return false;
		}
		
		// start of checksum area
		_cs = stringStartCS;
		_cs = getShort(KEY_CheckStart, 0);
		
		totalGamesPlayed = getLong(KEY_TotalGamesPlayed, 0);
		totalTutorialCompletions = getShort(KEY_TotalTutorialCompletions, 0);
		// Fields added in later versions are read only when the save is new enough; otherwise they
		// get fixed defaults.
		if ( version >= 2 )	{ currentTutorialFails = getShort(KEY_CurrentTutorialFails, 0); }
		else { currentTutorialFails = 0; }
		if ( version >= 4 )	{ tutorialSkipped = getBool(KEY_TutorialSkipped, false); }
		else { tutorialSkipped = false; }
		totalDistanceTravelledForward = getLong(KEY_TotalDistanceTravelled, 0);
		totalDistanceTravelledReverse = getLong(KEY_TotalDistanceTravelledReverse, 0);
		totalPassengersDroppedOff = getLong(KEY_TotalPassengersDroppedOff, 0);
		totalPassengersDisappointed = getLong(KEY_TotalPassengersDisappointed, 0);
		bestScore = getLong(KEY_BestScore, 0);
		totalGamesWhenBestScoreSet = getLong(KEY_TotalGamesWhenBestScoreSet, 0);
		money = getLong(KEY_Money, 0);
		totalMoneyAddedFree = getLong(KEY_TotalMoneyAddedFree, 0);
		totalMoneyAddedFP = getLong(KEY_TotalMoneyAddedFP, 0);
		totalMoneyAddedSale = getLong(KEY_TotalMoneyAddedSale, 0);
		totalMoneyRemoved = getLong(KEY_TotalMoneyRemoved, 0);
		spinsRemaining = getLong(KEY_Spins, 0);
		spinsUsed = getLong(KEY_SpinsUsed, 0);
		prizesWon = getLong(KEY_PrizesWon, 0);
		
		// These extra fields are read early, before any check that can fail.
		trySelectCharaterId = getLong(KEY_TrySelectCharacterId, -1);
		//preopen time 
		preOpenTime = getLong(KEY_PreOpenTime, 0);
		openCount = getLong(KEY_OpenCount, 0);
		openBuyCount = getLong(Key_OpenBuyCount, 0);
		buyThreeDayMissonReward = getBool(Key_ThreeDayMissionReward, false);
		yongjiuMissonReward = getBool(Key_YongjiuMissonReward, false);
		missionWuxian = getBool(Key_MissonWuxian, false);
		zunguitequanGift = getBool(Key_ZunguitequanGift, false);
		xinshouGigt = getBool(Key_XinshouGigt, false);
		haohuaGigt = getBool(Key_HaohuaGigt, false);
		ganenGigt = getBool(Key_GanenGigt, false);
		meiriGigt = getBool(Key_MeiriGigt, false);
		wangzheGigt = getBool(Key_WangzheGigt, false);
		zhizunGigt = getBool(Key_ZhizunGigt, false);
		chaozhiGigt = getBool(Key_ChaozhiGigt, false);
		meiriGiftBuyDayTime = getLong(Key_MeiriGiftBuyDayTime, 0);
		zunguitequanGiftBuyDayTime = getLong(Key_ZunguitequanGiftBuyDayTime, 0);
		fuhuoRemainCount = getLong(Key_FuhuoRemainCount, 0);
		openDoorDoubleRewardRemainCount = getLong(Key_OpenDoorDoubleRewardRemainCount, 0);
		fengwujiutian = getBool(Key_fengwujiutian, false);
		preBuyThreedayMissionRewardTime = getLong(Key_PreBuyThreeDayMissionReward, 0);
		giftRecord = getString(KEY_GiftBuyRecord, string.Empty);

		// A missing passenger string reads as empty, which deserializePassengers rejects, failing
		// the whole load.
		string characterString = getString( KEY_Characters, System.String.Empty );
		if ( !deserializePassengers( characterString ) )
		{
			return false;
		}

		string trainString = getString( KEY_Trains, System.String.Empty );
		if ( !deserializeTrains( trainString ) )
		{
			return false;
		}
				
		// Runs after deserializeTrains has filled ownedTrains; if several trains share the ID, the
		// last one wins.
		int loadedTrainId = getShort( KEY_CurrentTrain, 0 );
		currentTrain = null;
		foreach ( OwnedTrain t in ownedTrains )
		{
			if ( t.trainType.trainID == loadedTrainId )
			{
				currentTrain = t;
			}
		}
		if ( currentTrain == null )
		{
			return false;
		}
		
		string unlocksString = getString( KEY_Unlocks, System.String.Empty );
		if ( !deserializeUnlocks( unlocksString ) )
		{
			return false;
		}
		// Unlocks must be loaded first, because the checks below look up the saved current ID in
		// longTermUnlocks.
		currentLongTermUnlockID = getShort( KEY_CurrentUnlockID, 0 );
		int savedUnlockProgress = getLong( KEY_CurrentUnlockProgress, 0 );
		
		// Were we able to unlock the current unlock at some point?
		currentLongTermUnlockProgress = 0;
		// If the saved current target is already unlocked, it becomes 0 and progress stays 0, so
		// the objective lookup below is skipped.
		if ( longTermUnlocks.ContainsKey(currentLongTermUnlockID) && longTermUnlocks[currentLongTermUnlockID] )
		{
			// It should've been set up to the first locked object by this point, so any save failures to do with late unlocks should get corrected here - but make sure we check for a valid object after setting
			currentLongTermUnlockID = 0;
		}
		if ( currentLongTermUnlockID > 0 )
		{
			CLlongTermObjectives.LongTermObjective objective = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID(currentLongTermUnlockID);
			if ( objective == null )
			{
				// ID we saved for current unlock not found
				return false;
			}
			
			currentLongTermUnlockProgress = savedUnlockProgress;
			if ( currentLongTermUnlockProgress < 0 )
			{
				return false;
			}
			// Clamps to one short of the requirement, so loading never completes an objective;
			// example: required 20 and saved 25 restore as 19, and the next ProcessUnlocks with
			// any positive count unlocks it.
			currentLongTermUnlockProgress = Mathf.Clamp(currentLongTermUnlockProgress, 0, objective.passengersRequired-1);
		}
		
		lastGroundUnlockID = getShort( KEY_LastGroundUnlockID, 0 );
		totalGamesWhenLastGroundUnlocked = getLong( KEY_TotalGamesWhenLastGroundUnlocked, 0 );
		numFreeGiftsCollected = getShort( KEY_FreeGiftsCollected, 0 );
		freeGiftStartTime = getLong( KEY_FreeGiftStartTime, 0 );
		if ( version >= 5 ) { controlMethod = (e_controlMethod)getShort( KEY_ControlMethod, (int)e_controlMethod.Swipe ); } 
		else { controlMethod = e_controlMethod.Swipe; }
		batterySaverEnabled = getBool( KEY_BatterySaverEnabled, false );
		soundEnabled = getBool( KEY_SoundEnabled, true );
		adsEnabled = getBool( KEY_AdsEnabled, true );
		if ( version >= 3 ) { notificationsEnabled = getBool( KEY_NotificationsEnabled, true ); } 
		else { notificationsEnabled = true; }
		coinDoublerOwned = getBool( KEY_CoinDoublerOwned, false );
		coinTriplerOwned = getBool( KEY_CoinTriplerOwned, false );
		disableAdsOwned = getBool( KEY_DisableAdsOwned, false );
		temporaryCoinMultiplierActive = getBool( KEY_TemporaryCoinMultiplierActive, false );
		temporaryCoinMultiplierMultiple = getShort( KEY_TemporaryCoinMultiplierMultiple, 0 );
		temporaryCoinMultiplierEndTime = getLong( KEY_TemporaryCoinMultiplierEndTime, 0 );
		ratingStatus = (e_ratingStatus)getShort( KEY_RatingStatus, (int)e_ratingStatus.NotRated );
		numGamesSinceRatingStatusSet = getLong( KEY_NumGamesSinceRatingStatusSet, 0 );
		haveRegisteredForNotifications = getBool( KEY_RegisteredForNotifications, false );
		lastAdShownTime = getLong( KEY_LastAdShownTime, 0 );
		numAdSkipsSinceLastAdShown = getShort( KEY_NumAdSkipsSinceLastAdShown, 0 );
		// A save without an install time treats the load moment as the install, which restarts the
		// first-sale waits.
		installTime = getLong( KEY_InstallTime, CLutil.GetCurrentTimestamp() );
		totalGameTime = getLong( KEY_TotalGameTime, 0 );
		string savedSaleDetails = getString( KEY_ScheduledSales, System.String.Empty );
		if ( !deserializeSales( savedSaleDetails ) )
		{
			return false;
		}
		lastPurchaseTime_FP = getLong( KEY_LastPurchaseTime_FP, 0 );
		lastPurchaseTime_sale = getLong( KEY_LastPurchaseTime_sale, 0 );
		numPurchases_FP = getShort( KEY_NumPurchases_FP, 0 );
		numPurchases_sale = getShort( KEY_NumPurchases_sale, 0 );
		lastPurchaseWasSale = getBool( KEY_LastPurchaseWasSale, false );
		lastPurchaseGameTime = getLong( KEY_LastPurchaseGameTime, 0 );
		totalGamesWhenLastSeenFlashSale = getLong( KEY_TotalGamesWhenLastSeenFlashSale, 0 );
		lastSeenFlashSaleStartTime = getLong( KEY_LastSeenFlashSaleStartTime, 0 );
		lastSeenFlashSaleTime = getLong( KEY_LastSeenFlashSaleTime, 0 );
		lastSeenFlashSaleGameTime = getLong( KEY_LastSeenFlashSaleGameTime, 0 );
		numFlashSalesSeen = getShort( KEY_NumFlashSalesSeen, 0 );
		lastSeenSaleStartTime = getLong( KEY_LastSeenSaleStartTime, 0 );
		lastSeenSaleTime = getLong( KEY_LastSeenSaleTime, 0 );
		numSalesSeen = getShort( KEY_NumSalesSeen, 0 );
		
		
		string tipTimesString = getString( KEY_LastSeenTipTimes, System.String.Empty );
		if ( !deserializeLastSeenTipTimes( tipTimesString ) )
		{
			return false;
		}
		
		perfSettingsFrameRate = getShort( KEY_PerfSettingsFrameRate, 0 );
		perfSettingsHalfRes = getBool( KEY_PerfSettingsHalfRes, false );
		perfSettingsQualityLevel = getShort( KEY_PerfSettingsQualityLevel, 0 );
		perfSettingsAntialiasing = getBool( KEY_PerfSettingsAntialiasing, false );
			
		// The end marker is checked only after everything else has been read, so a bad marker
		// still discards the whole load.
		int endCS = getShort( KEY_CheckEnd, 0 );
		if ( endCS != CLsaveData.endCS )
		{
			return false;
		}
		
        // The companion store loads only after this store has loaded successfully.
        CLsaveData_tw.Instance.Load();

		return true;
	}
	
	// Passengers
	// One map containing passengerID, timesPickedUpID
	// and one map containing passengerID, timesDroppedOff
	// Format is "v3|p,1,19|p,2,25|d,0,25|x"
	// v3 = version
	// p = pickedUpTimes
	// d = dropdOffTimes
	// s = seenInAlbum
	// x = END
	
	private string serializePassengers()
	{
		// Always writes v3, while the parser also reads v1 and v2. Example: picked up {4:2},
		// dropped off {4:1} and seen [4] give "v3|p,4,2|d,4,1|s,4|x".
		string result = "v3";
		
		foreach ( KeyValuePair<int,int> entry in pickedUpPassengers )
		{
			result += "|p," + entry.Key + "," + entry.Value;
		}
		
		foreach ( KeyValuePair<int,int> entry in droppedOffPassengers )
		{
			result += "|d," + entry.Key + "," + entry.Value;
		}
		
		foreach ( int id in seenInAlbumPassengers )
		{
			result += "|s," + id;
		}
		
		result += "|x";
		
		return result;
	}
	
	// Trains
	// Format is "v0|4,0,0,300,500,1234567890|x"
	// v = version
	// x = END
	// 4 = train ID
	// 0 = lifetime refuels (not used anymore, but maintains compatibility with previous version)
	// 0 = extra carriages
	// 300 = totalDistanceTravelledSinceRefuel
	// 500 = totalDistanceTravelledSinceRepair
	// 1234567890 = lastJourneyEndTimestamp
	
	private string serializeTrains()
	{
		// The second field is always written as 0 to keep six fields per entry. Example: train 4
		// with one extra carriage gives "v0|4,0,1,300,500,1234567890|x".
		string result = "v0";
		
		foreach ( OwnedTrain lt in ownedTrains )
		{
			result += "|" + lt.trainType.trainID + ",0," + lt.extraCarriages + ",";
			result += lt.totalDistanceTravelledSinceRefuel + ",";
			result += lt.totalDistanceTravelledSinceRepair + ",";
			result += lt.lastJourneyEndTimestamp;
		}
			
		result += "|x";
		
		return result;
	}

	
	// Unlocks
	// One map containing unlockID, unlocked (1 when unlocked)
	// Format is "v0|2,1|x"
	// v = version
	// x = END
	// 2 = unlock ID
	// 1 = unlocked
	
	private string serializeUnlocks()
	{
		// Writes every map entry, false ones included, as 1 or 0.
		string result = "v0";
		
		foreach ( KeyValuePair<int,bool> entry in longTermUnlocks )
		{
			result += "|" + entry.Key + "," + (entry.Value?"1":"0");
		}
			
		result += "|x";
		
		return result;
	}
	
	/// <summary>
	/// Format is "v0|start,end,flag|x" with flag 1 for a flash sale and 0 otherwise; an empty
	/// schedule gives "v0|x".
	/// </summary>
	private string serializeSales()
	{
		string result = "v0";
		
		foreach ( SaleDetails sale in scheduledSales )
		{
			result += "|" + sale.startTime + "," + sale.endTime + "," + (sale.flashSale?1:0);
		}
			
		result += "|x";
		
		return result;
	}

	// Last seen tip times
	// One map containing tipID, and when it was last seen by them (timestamp)
	// Format is "v0|5,123455|6,123456|x"
	// v = version
	// x = END
	// 5 = tipID
	// 123455 = last time seen in timestamp
	
	private string serializeLastSeenTipTimes()
	{
		// An empty map gives "v0|x", which the parser accepts as no tips seen.
		string result = "v0";
		
		foreach ( KeyValuePair<int,int> entry in lastSeenTipTimes )
		{
			result += "|" + entry.Key + "," + entry.Value;
		}
		
		result += "|x";
		
		return result;
	}

	/// <summary>
	/// All three collections are replaced before parsing, so a failure leaves them empty or partly
	/// filled, and Start's reset replaces them.
	/// </summary>
	private bool deserializePassengers( string s )
	{
		pickedUpPassengers = new Dictionary<int,int>(10);
		droppedOffPassengers = new Dictionary<int,int>(10);
		seenInAlbumPassengers = new List<int>(10);
		
		if ( s == string.Empty )
		{
			return false;
		}
		
		string[] passengerEntries = s.Split('|');
		// "v3|x" splits into 2 parts and gives a valid empty result, while a lone "v3" has 1 part
		// and fails.
		if ( passengerEntries.Length < 2 )
		{
			return false;
		}
		
		// v1 entries have no type letter, and the same count goes into both the picked-up and
		// dropped-off maps.
		if ( passengerEntries[0] == "v1" && passengerEntries[passengerEntries.Length-1] == "x" )
		{
			// v1 - each entry is id,count, used for both picked up and dropped off
			for ( int i = 1; i < passengerEntries.Length-1; ++i )
			{
				string[] entry = passengerEntries[i].Split(',');
				if ( entry.Length != 2 )
				{
					return false;
				}
				int id;
				if ( !int.TryParse( entry[0], out id ) )
				{
					return false;
				}
				int count;
				if ( !int.TryParse( entry[1], out count ) )
				{
					return false;
				}
				if ( id < 0 || count < 0 )
				{
					return false;
				}
				
				pickedUpPassengers[id] = count;
				droppedOffPassengers[id] = count;
			}

			return true;
		}
		else if ( passengerEntries[0] == "v2" && passengerEntries[passengerEntries.Length-1] == "x" )
		{
			// v2 - each entry is type,id,count (p = picked up, d = dropped off)
			for ( int i = 1; i < passengerEntries.Length-1; ++i )
			{
				string[] entry = passengerEntries[i].Split(',');
				if ( entry.Length != 3 )
				{
					return false;
				}
				int id;
				if ( !int.TryParse( entry[1], out id ) )
				{
					return false;
				}
				int count;
				if ( !int.TryParse( entry[2], out count ) )
				{
					return false;
				}
				if ( id < 0 || count < 0 )
				{
					return false;
				}
				
				// In v2 only "p" and "d" are valid types, and any other letter fails the load.
				if ( entry[0] == "p" )
				{
					pickedUpPassengers[id] = count;
				}
				else if ( entry[0] == "d" )
				{
					droppedOffPassengers[id] = count;
				}
				else
				{
					return false;
				}
			}
			
			return true;
		}
		else if ( passengerEntries[0] == "v3" && passengerEntries[passengerEntries.Length-1] == "x" )
		{
			// v3 - as v2, plus s,id for passengers seen in the album
			for ( int i = 1; i < passengerEntries.Length-1; ++i )
			{
				string[] entry = passengerEntries[i].Split(',');
				// Every v3 entry needs at least a type and an ID, and the ID is parsed before the
				// type decides how many fields are required.
				if ( entry.Length < 2 )
				{
					return false;
				}
				int id;
				if ( !int.TryParse( entry[1], out id ) )
				{
					return false;
				}
				if ( entry[0] == "p" )
				{
					if ( entry.Length != 3 )
					{
						return false;
					}
					int count;
					if ( !int.TryParse( entry[2], out count ) )
					{
						return false;
					}
					if ( id < 0 || count < 0 )
					{
						return false;
					}
					pickedUpPassengers[id] = count;
				}
				else if ( entry[0] == "d" )
				{
					if ( entry.Length != 3 )
					{
						return false;
					}
					int count;
					if ( !int.TryParse( entry[2], out count ) )
					{
						return false;
					}
					if ( id < 0 || count < 0 )
					{
						return false;
					}
					droppedOffPassengers[id] = count;
				}
				else if ( entry[0] == "s" )
				{
					if ( entry.Length != 2 )
					{
						return false;
					}
					if ( id < 0 )
					{
						return false;
					}
					// Repeated "s" entries for one ID are stored once.
					if ( !seenInAlbumPassengers.Contains(id) )
					{
						seenInAlbumPassengers.Add(id);
					}
				}
				else
				{
					return false;
				}
			}
			
			return true;
		}
		
		// Reached for an unknown version tag or a missing trailing "x".
		return false;
	}
	
	/// <summary>
	/// Builds new OwnedTrain objects, so Load must re-point currentTrain at one of them afterwards.
	/// </summary>
	private bool deserializeTrains( string s )
	{
		ownedTrains = new List<OwnedTrain>(10);
		
		if ( s == string.Empty )
		{
			return false;
		}
		
		string[] trainEntries = s.Split('|');
		if ( trainEntries.Length < 2 )
		{
			return false;
		}
		
		if ( trainEntries[0] != "v0" )
		{
			return false;
		}
		if ( trainEntries[trainEntries.Length-1] != "x" )
		{
			return false;
		}

		for ( int i = 1; i < trainEntries.Length-1; ++i )
		{
			string[] entry = trainEntries[i].Split(',');
			if ( entry.Length != 6 )
			{
				return false;
			}
			
			OwnedTrain ot = new OwnedTrain();
			ot.trainType = null;
			
			int trainID;
			if ( !int.TryParse( entry[0], out trainID ) )
			{
				return false;
			}
			// A trainID the game no longer defines fails the whole load.
			ot.trainType = GameManager.GetInstance().trainTypes.GetTrainType( trainID );
			if ( ot.trainType == null )
			{
				return false;
			}
			
			// Legacy refuelCount - skip it
			int refuelCountLegacy;
			// The legacy field must still parse as an int, but its value is discarded.
			if ( !int.TryParse( entry[1], out refuelCountLegacy ) )
			{
				return false;
			}
			
			// TryParse writes straight into the new train's fields, which works because OwnedTrain
			// is a class with public fields.
			if ( !int.TryParse( entry[2], out ot.extraCarriages ) )
			{
				return false;
			}
			if ( !int.TryParse( entry[3], out ot.totalDistanceTravelledSinceRefuel ) )
			{
				return false;
			}			
			if ( !int.TryParse( entry[4], out ot.totalDistanceTravelledSinceRepair ) )
			{
				return false;
			}
			if ( !int.TryParse( entry[5], out ot.lastJourneyEndTimestamp ) )
			{
				return false;
			}
			
			ownedTrains.Add(ot);
		}
			
		return true;
	}
	
	/// <summary>
	/// Values other than 0 and 1 fail the load, and a repeated ID keeps its last value.
	/// </summary>
	private bool deserializeUnlocks( string s )
	{
		longTermUnlocks = new Dictionary<int, bool>(20);
		
		if ( s == string.Empty )
		{
			return false;
		}
		
		string[] sEntries = s.Split('|');
		if ( sEntries.Length < 2 )
		{
			return false;
		}
		
		if ( sEntries[0] != "v0" )
		{
			return false;
		}
		if ( sEntries[sEntries.Length-1] != "x" )
		{
			return false;
		}

		for ( int i = 1; i < sEntries.Length-1; ++i )
		{
			string[] entry = sEntries[i].Split(',');
			if ( entry.Length != 2 )
			{
				return false;
			}
			
			int id;
			if ( !int.TryParse( entry[0], out id ) )
			{
				return false;
			}
			int val;
			if ( !int.TryParse( entry[1], out val ) )
			{
				return false;
			}
			if ( val < 0 || val > 1 )
			{
				return false;
			}
			
			Debug.Log("Unlock " + id + " val is " + val);
			// Every entry is logged during Load.
			longTermUnlocks[id] = (val==1);
		}
		
		return true;
	}
	
	private bool deserializeSales( string s )
	{
		scheduledSales = new List<SaleDetails>(10);
		
		if ( s == string.Empty )
		{
			return false;
		}
		
		string[] sEntries = s.Split('|');
		if ( sEntries.Length < 2 )
		{
			return false;
		}
		
		if ( sEntries[0] != "v0" )
		{
			return false;
		}
		if ( sEntries[sEntries.Length-1] != "x" )
		{
			return false;
		}

		for ( int i = 1; i < sEntries.Length-1; ++i )
		{
			Debug.Log("Sale " + i + " is " + sEntries[i]);
			
			string[] entry = sEntries[i].Split(',');
			if ( entry.Length != 3 )
			{
				return false;
			}
			
			SaleDetails sale;
			if ( !int.TryParse( entry[0], out sale.startTime ) )
			{
				return false;
			}
			if ( !int.TryParse( entry[1], out sale.endTime ) )
			{
				return false;
			}
			int val;
			if ( !int.TryParse( entry[2], out val ) )
			{
				return false;
			}
			// Only 1 marks a flash sale; any other integer loads as a regular sale.
			sale.flashSale = (val==1);
			
			// Cut off to a maximum duration of one day
			if ( sale.endTime > (sale.startTime + 24 * 60 * 60) )
			{
				// Example: start 1000 and end 100000 become end 1000 + 86400 = 87400.
				sale.endTime = sale.startTime + 24*60*60;
			}
			
			scheduledSales.Add(sale);
		}
		
		return true;
	}
	
	/// <summary>
	/// Tip IDs and timestamps are not range-checked, and a repeated tip ID keeps its last
	/// timestamp.
	/// </summary>
	private bool deserializeLastSeenTipTimes( string s )
	{
		lastSeenTipTimes = new Dictionary<int,int>(10);
		
		if ( s == string.Empty )
		{
			return false;
		}
		
		string[] sEntries = s.Split('|');
		if ( sEntries.Length < 2 )
		{
			return false;
		}
		
		if ( sEntries[0] != "v0" )
		{
			return false;
		}
		if ( sEntries[sEntries.Length-1] != "x" )
		{
			return false;
		}

		for ( int i = 1; i < sEntries.Length-1; ++i )
		{
			string[] entry = sEntries[i].Split(',');
			if ( entry.Length != 2 )
			{
				return false;
			}
			
			int key;
			if ( !int.TryParse( entry[0], out key ) )
			{
				return false;
			}
			int val;
			if ( !int.TryParse( entry[1], out val ) )
			{
				return false;
			}
			
			lastSeenTipTimes[key] = val;
		}
		
		return true;
	}
    
    /// <summary>
    /// A mutable class shared by reference: currentTrain points at an element of ownedTrains, so
    /// changes through either are the same object.
    /// </summary>
    public class OwnedTrain {
		public TrainTypes.TrainType trainType;
		public int extraCarriages;
		public int totalDistanceTravelledSinceRefuel;
		public int totalDistanceTravelledSinceRepair;
		public int lastJourneyEndTimestamp;
		
		/// <summary>
		/// The index is clamped to the cost array, so past the last entry the last cost repeats;
		/// with 3 costs and 5 extra carriages, index 2 is used.
		/// </summary>
		public int GetCurExtraCarriageCost()
		{
			return trainType.extraCarriageCost[ Mathf.Clamp( extraCarriages, 0, trainType.extraCarriageCost.Length-1 ) ];
		}
		
		public bool CanAddCarriage()
		{
			// Example: 2 starting carriages and 4 maximum allow carriages while extraCarriages is
			// 0 or 1, and return false at 2.
			return trainType.startCarriages + extraCarriages < trainType.maxCarriages;
		}
		
		public int GetFuelPercentage()
		{
			// Once the fuel distance is used up and the free-refuel timer has run out, this call
			// itself refills the train and returns 100.
			if (totalDistanceTravelledSinceRefuel >= trainType.distanceBeforeRefuel && GetTimeToFreeRefuel() <= 0)
			{
				totalDistanceTravelledSinceRefuel = 0;
				return 100;
			}
			else
			{
				// Example: with distanceBeforeRefuel 400, 300 travelled gives ceil(25.0) = 25.
				// Going past the limit while the timer still runs gives a negative value that
				// clamps to 0.
				return Mathf.Clamp
				(Mathf.CeilToInt(100.0f * ((trainType.distanceBeforeRefuel - totalDistanceTravelledSinceRefuel)) / trainType.distanceBeforeRefuel), 0, 100);
			}
		}
		
		public int GetRepairPercentage()
		{
			// Same lazy reset as fuel: calling this can repair the train.
			if (totalDistanceTravelledSinceRepair >= trainType.distanceBeforeRepair && GetTimeToFreeRepair() <= 0)
			{
				totalDistanceTravelledSinceRepair = 0;
				return 100;
			}
			else
			{
				return Mathf.Clamp
					(Mathf.CeilToInt(100.0f * ((trainType.distanceBeforeRepair - totalDistanceTravelledSinceRepair)) / trainType.distanceBeforeRepair), 0, 100);
			}
		}
		
		/// <summary>
		/// Example: minutesToRefuel 10 with the last journey ending 120 seconds ago gives 600 - 120
		/// = 480. The count runs from the journey end whatever the fuel level.
		/// </summary>
		public int GetTimeToFreeRefuel()
		{
			int timeSinceLastJourneyEnded = CLutil.GetCurrentTimestamp() - lastJourneyEndTimestamp;
			return Mathf.Max(0, trainType.minutesToRefuel * 60 - timeSinceLastJourneyEnded);
		}
		
		/// <summary>
		/// Same timing as GetTimeToFreeRefuel, using minutesToRepair.
		/// </summary>
		public int GetTimeToFreeRepair()
		{
			int timeSinceLastJourneyEnded = CLutil.GetCurrentTimestamp() - lastJourneyEndTimestamp;
			return Mathf.Max(0, trainType.minutesToRepair * 60 - timeSinceLastJourneyEnded);
		}
		
		/// <summary>
		/// Two passengers per carriage, counting starting and extra carriages: 3 carriages give 6.
		/// </summary>
		public int GetCurrentMaxPassengers()
		{
			return ( trainType.startCarriages + extraCarriages ) * 2;
		}
	}
}
