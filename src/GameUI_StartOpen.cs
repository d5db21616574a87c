/*
 * Builds the station-opening screen, which shows a 3D station and pays a score out as money. Show
 * resets the counts, sets the multiplier xiShu and labels the doubling offer. It then clones the
 * station and starts coroutines that add the train, ground pieces and passengers and count them
 * frame by frame, recomputing and redisplaying the score at each step. StartOpenButton pays
 * totalScore times xiShu and records the opening. CloseButton queues closeGameState and animates
 * off, and backAnimComplete then stops the coroutines, switches state and destroys the clone.
 * _Start must run first, as it finds the station camera and parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using System;
using SmartLocalization;

/// <summary>
/// 开门界面逻辑处理， 调用 openDoorData 获取相关积分奖励预点
/// 
/// </summary>

public class GameUI_StartOpen : MonoBehaviour
{

    public GameObject startOpenUI;
    public GameObject closeButtonObj;
    public Text stationNameText;
    public Text startOpenText;
    public Text passengersText;
    public Text trainsText;
    public Text openDoubleRewardText;
    public Text openDoubleRewardText_Android;
    public GameObject adIcon;
    public GameObject AdButton;
	public Text mapText;
	public Text carriagesText;
	public Text mapInfoText;
	public Text carriagesInfoText;
    public Text passengersInfoText;
    public Text trainsInfoText;
    public Text scoreInfoText;
    [SerializeField]
    private AudioClip doubleGoldAudio;

    public Animator starOpenAnimator;

    /// <summary>
    /// State queued when the screen is closed; it is set through SetCloseGameState before
    /// CloseButton is used.
    /// </summary>
    private Game.e_gameState closeGameState;

    CLsaveData saveData;

    // 普通乘客记分
    private int generalPassengersScore;
    // 稀有乘客记分
    private int rarePassengersScore;
    // 普通列车记分
    private int generalTrainsScore;
    // 稀有列车记分
    private int rareTrainsScore;
    // 地图解锁得分
    private int mapScore;
    // 车厢得分
    private int carriageScore;

    /// <summary>
    /// Sum of all six parts without the multiplier; the payout is this times xiShu.
    /// </summary>
    private int totalScore;

    private Camera stationCamera;
    private GameObject stationCameraObj;
    private Transform stationParent;
    private GameObject stationClone;
    private Transform stationTrans;
    private StationObjCtrl stationObjCtrl;

    private Transform trainStrans;
    private Transform trainStationStrans;

    private Transform passengersTran;
    // 普通乘客数量
    private int generalPassengersCount;
    // 稀有乘客数量
    private int rarePassengersCount;
    // 普通列车数量
    private int generalTrainsCount;
    // 稀有列车数量
    private int rareTrainsCount;
    // 车厢总数
    private int CarriageCount;

    private bool trainIsCreate = false;

    /// <summary>
    /// Payout multiplier, reset to 1 on each Show and doubled by each bonus that applies: the
    /// openDoorDouble flag, a remaining free double or an openBuyCount of two or more, and a
    /// confirmed purchase. With the flag and a free double, it is 4.
    /// </summary>
    private int xiShu = 1;

    public void _Start()
    {
        stationCameraObj = GameObject.Find("/StationCamera");
        stationCamera = stationCameraObj.GetComponent<Camera>();
        stationParent = GameObject.Find("/Dynamic Objects").transform;
    }

    public void _Update()
    {


    }




    public void Show()
    {
        trainIsCreate = false;

        generalPassengersCount = 0;
        rarePassengersCount = 0;

        generalTrainsCount = 0;
        rareTrainsCount = 0;

        CarriageCount = 0;

        xiShu = 1;

        // This doubling comes first; initLocalLanguae may double again.
        if (CLsaveData_tw.Instance.openDoorDouble == 1)
        {
            xiShu *= 2;
        }

        saveData = CLsaveData.GetInstance();
        // Needs saveData assigned above, because it reads the double-reward and purchase counts
        // from it.
        initLocalLanguae();
        // All counts were just zeroed, so this first total holds only the map part; the coroutines
        // add the rest.
        CalcScore();
        initScreenData();

        startOpenUI.SetActive(true);
        closeButtonObj.SetActive(true);
        starOpenAnimator.SetBool("onscreen", true);

        // The camera stays on while the screen is up and is switched off in backAnimComplete.
        stationCamera.enabled = true;

        Debug.Log("money = " + saveData.money);

        // 创建车站
        GameObject station = StationPrebabManage.getInstance().station;

		// A fresh clone is made on every Show and destroyed in backAnimComplete.
		stationClone = Instantiate( station );
        stationObjCtrl = stationClone.GetComponent<StationObjCtrl>();

        stationTrans = stationClone.transform;
        stationTrans.parent = stationParent;
        stationTrans.localPosition = Vector3.zero;
        stationTrans.localRotation = Quaternion.Euler(Vector3.zero);
        stationTrans.localScale = Vector3.one;

        // The coroutine runs up to its first yield at once, so the train and its child lookups are
        // done before the next line.
        StartCoroutine(CreateElseObj());

        // Must be found before CreatePassengers starts, because each passenger is parented under
        // it.
        passengersTran = stationTrans.FindChild("trainstation/passengers");

        adIcon.SetActive(false);
        openDoubleRewardText.gameObject.SetActive(false);

        StartCoroutine(CreatePassengers());
        StartCoroutine(CaleTrain());

	}

	/// <summary>
	/// Creates the station train, then adds one ground piece per frame under the train station on
	/// the Station layer.
	/// </summary>
	private IEnumerator CreateElseObj()
    {
        trainStationStrans = stationTrans.FindChild("trainstation");
        trainStrans = stationTrans.FindChild("train");

        int layer = LayerMask.NameToLayer("Station");

        Game.GetInstance().CreatStationTrain(trainStrans);
        trainIsCreate = true;
        // Yielding a plain value waits one frame in Unity.
        yield return 1;

        for (int i = 0; i < StationPrebabManage.getInstance().ground.Length; i++)
        {
            GameObject groudRes = StationPrebabManage.getInstance().ground[i];

            GameObject groudClone = Instantiate(groudRes);
            groudClone.transform.parent = trainStationStrans;
            groudClone.transform.localPosition = Vector3.zero;
            groudClone.transform.localRotation = Quaternion.Euler(Vector3.zero);
            groudClone.transform.localScale = Vector3.one;
            groudClone.layer = layer;
            yield return 1;
        }


    }

    /// <summary>
    /// Counts each owned train as rare (quality 1) or general (quality 0), with any other quality
    /// counted in neither, and adds its carriages regardless of quality.
    /// </summary>
    private IEnumerator CaleTrain()
    {
        Debug.Log("ownedTrainsCount == " + saveData.GetNumOwnedTrain());

        foreach (CLsaveData.OwnedTrain ot in saveData.ownedTrains)
        {

            int unlockId = ot.trainType.unlockID;

            Debug.Log("unlockId == " + unlockId);

            byte q = GameManager.GetInstance().trainTypes.trainTypesDic[unlockId].quality;

            if (q == 1)
            {
                rareTrainsCount++;
            }
            else if (q == 0)
            {
                generalTrainsCount++;
            }

            CarriageCount += GameManager.GetInstance().trainTypes.trainTypesDic[unlockId].GetCarriage();

            Debug.Log("CarriageCount = " + CarriageCount);
            // The score is recomputed after the frame wait, so the last train shows up one frame
            // later.
            yield return 1;

            CalcScore();

            initScreenData();
        }

    }

    /// <summary>
    /// Places one model per entry in droppedOffPassengers, keyed by character type, and counts it
    /// as rare or general in the same way as the trains.
    /// </summary>
    private IEnumerator CreatePassengers()
    {
        // 计算列数
        int passengersCount = saveData.GetNumDroppedOffPassengers();
        // Rows per column: with 12 passengers, loc is 3, so passenger 7 lands in column 2, row 1,
        // at x = -(1.2 + jitterX) and z = -(0.6 + jitterZ).
        int loc = passengersCount / 5 + 1;

        // 横向移动间隔
        float locSpace = 0.6f;
        float rowSpace = 0.6f;
        int i = 0;

        foreach (KeyValuePair<int, int> kv in saveData.droppedOffPassengers)
        {
            if (GameManager.GetInstance().characterTypes.characterTypes[kv.Key].quality == 1)
            {
                rarePassengersCount++;
            }
            else if (GameManager.GetInstance().characterTypes.characterTypes[kv.Key].quality == 0)
            {
                generalPassengersCount++;
            }

            GameObject passagenersRes = GameManager.GetInstance().characterTypes.GetCharacterPrefab(kv.Key);

            GameObject passagenersColne = GameObject.Instantiate(passagenersRes);
            passagenersColne.transform.parent = passengersTran;

            // Seeding with the index gives each slot the same offset on every Show; each jitter
            // lies between 0 and 0.49.
            System.Random jitterRandomX = new System.Random(i);
            System.Random jitterRandomZ = new System.Random(i + 100);
            float jitterX = jitterRandomX.Next(0, 50) / 100f;
            float jitterZ = jitterRandomZ.Next(0, 50) / 100f;


            passagenersColne.transform.localPosition = new Vector3(-(i / loc * locSpace + jitterX), 0.0f, -(i % loc * rowSpace + jitterZ));
            passagenersColne.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 270.0f, 0.0f));
            passagenersColne.transform.localScale = Vector3.one;
            passagenersColne.layer = LayerMask.NameToLayer("StationPassangers");

            stationObjCtrl.passangersObj.Add(passagenersColne);

            CalcScore();
            initScreenData();

            i++;
            // Stops after passengersCount entries, skipping the frame wait after the last one.
            if (i == passengersCount)
            {
                break;
            }
            yield return 1;
        }


    }

    /// <summary>
    /// Rare parts go inside the colour tag after a plus. The total is shown unmultiplied, with " X"
    /// and xiShu appended only when xiShu is not 1; for example, totalScore 150 and xiShu 2 give
    /// "+150&lt;color=#00ff12&gt; X2&lt;/color&gt;".
    /// </summary>
    private void initScreenData()
    {
        Debug.Log("开始初始化数据");
        mapInfoText.text = mapScore.ToString();
        carriagesInfoText.text = carriageScore.ToString();
        passengersInfoText.text = string.Format("{0}<color=#00ff12>+{1}</color>",generalPassengersScore,rarePassengersScore);
        trainsInfoText.text = string.Format("{0}<color=#00ff12>+{1}</color>", generalTrainsScore, rareTrainsScore);
        scoreInfoText.text = string.Format("+{0}<color=#00ff12>{1}</color>",totalScore,xiShu==1?string.Empty: " X" + xiShu);
        Debug.Log("结束初始化数据 " + passengersInfoText.text + "," + trainsInfoText.text);
    }

    /// <summary>
    /// Besides localizing labels, this decides the doubling offer. With a free double remaining, or
    /// with none but an openBuyCount of two or more, the double is applied at once, "playAd" is set
    /// and the ad button is hidden; otherwise an openBuyCount of 0 or 1 picks which priced offer
    /// text to show.
    /// </summary>
    private void initLocalLanguae()
    {
        stationNameText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Station.Name");
        startOpenText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Station.StartOpen");
        passengersText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Station.Passengers");
        trainsText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Station.Trains");
        if (saveData.openDoorDoubleRewardRemainCount == 0)
        {
            if (saveData.openBuyCount == 0)
            {
                IapAndroidData.IpaAndroidItem ipdAndroidItem = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(IapAndroidData.IapAndroidLabel.shoucikaimenfanbei);
                openDoubleRewardText_Android.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Station.0.1Buy_Android") , ipdAndroidItem.price);
            }
            else if (saveData.openBuyCount == 1)
            {
                IapAndroidData.IpaAndroidItem yongjiuipdAndroidItem = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(IapAndroidData.IapAndroidLabel.yongjiukaimenfanbei);
                openDoubleRewardText_Android.text =string.Format( SmartLocalization.LanguageManager.Instance.GetTextValue("Station.yongjiu_Android"),yongjiuipdAndroidItem.price);
            }
            else
            {
                xiShu *= 2;
                starOpenAnimator.SetBool("playAd", true);
                AdButton.SetActive(false);
            }
        }
        else {
            xiShu *= 2;
            starOpenAnimator.SetBool("playAd",true);
            AdButton.SetActive(false);
        }
      
		mapText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Station.Map");
		carriagesText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Station.Carriages");

    }

	/// <summary>
	/// Each part is a count times a cost from openDoorDatas: index 0 map, 1 general trains, 2 rare
	/// trains, 3 carriages, 4 general passengers, 5 rare passengers.
	/// </summary>
	private void CalcScore(){
		int mapId = CLsaveData_tw.Instance.unLockMaxGroundId;
        int colorXi = GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[mapId].scoreXi;

        // The map part scales with the scoreXi of the highest unlocked ground; for example,
        // scoreXi 3 and cost 20 give 60.
        mapScore = colorXi * GameManager.GetInstance().opendoorData.openDoorDatas[0].cost;

        carriageScore = CarriageCount * GameManager.GetInstance().opendoorData.openDoorDatas[3].cost;

		generalPassengersScore = generalPassengersCount * GameManager.GetInstance().opendoorData.openDoorDatas[4].cost;

		rarePassengersScore= rarePassengersCount * GameManager.GetInstance().opendoorData.openDoorDatas[5].cost;

		generalTrainsScore = generalTrainsCount * GameManager.GetInstance().opendoorData.openDoorDatas[1].cost;

		rareTrainsScore = rareTrainsCount * GameManager.GetInstance().opendoorData.openDoorDatas[2].cost;

        totalScore = mapScore + carriageScore + generalPassengersScore + rarePassengersScore + generalTrainsScore + rareTrainsScore;

    }

    /// <summary>
    /// Returns the payout; for example, totalScore 150 with xiShu 4 gives 600.
    /// </summary>
    public int getTotalScore()
    {
        return totalScore * xiShu;
    }

    public void SetCloseGameState(Game.e_gameState _closeGameState)
    {
        closeGameState = _closeGameState;
    }

    public void CloseButton ()
	{
		// Guarding on the flag ignores repeat presses; clearing "playAd" and "open" resets the
		// animator for the next Show.
		if (starOpenAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();
			Game.GetInstance ().SetNextGameState (closeGameState);
			starOpenAnimator.SetBool ("onscreen", false);

            starOpenAnimator.SetBool("playAd", false);
            starOpenAnimator.SetBool("open", false);


        }
	}



	public void StartOpenButton ()
	{
        // Uses up one free double, if any, before paying out.
        if (saveData.openDoorDoubleRewardRemainCount > 0)
        {
            saveData.openDoorDoubleRewardRemainCount--;
            saveData.Save();
        }
        closeButtonObj.SetActive (false);
        // Pays the multiplied total, the same value getTotalScore returns.
        saveData.AddMoney(totalScore * xiShu, true, false);
        // Stores the opening time as whole seconds since the Unix epoch.
        saveData.preOpenTime = CurTimeSpan();

        saveData.openCount++;
        saveData.Save();

        starOpenAnimator.SetBool("open", true);

        stationObjCtrl.run3();
        Game.GetInstance().PlayDefaultButtonSound();
	} 

    /// <summary>
    /// Shows a confirmation dialog for the first-time offer when openBuyCount is 0, or for the
    /// other offer when it is 1. On confirmation the multiplier doubles, the score line is redrawn
    /// and the sound plays; any other count only logs an error.
    /// </summary>
    public void OpenDoubleRewardButton()
    {
        if (saveData.openBuyCount == 0)
        {
            Game.GetInstance().sencondComfirm.ShowSencondComfirm(IapAndroidData.IapAndroidLabel.shoucikaimenfanbei,
                (bool ret)=> {
                    if (ret)
                    {
                        starOpenAnimator.SetBool("playAd", true);
                        xiShu *= 2;
                        scoreInfoText.text = string.Format("+{0}<color=#00ff12>{1}</color>", totalScore, xiShu == 1 ? string.Empty : " x" + xiShu);
                        Game.GetInstance().PlaySound(doubleGoldAudio); 
                    }
                }
                );
        }
        else if (saveData.openBuyCount == 1)
        {
            Game.GetInstance().sencondComfirm.ShowSencondComfirm(IapAndroidData.IapAndroidLabel.yongjiukaimenfanbei,
                 (bool ret) => {
                     if (ret)
                     {
                         starOpenAnimator.SetBool("playAd", true);
                         xiShu *= 2;
                         scoreInfoText.text = string.Format("+{0}<color=#00ff12>{1}</color>", totalScore, xiShu == 1 ? string.Empty : " x" + xiShu);
                         Game.GetInstance().PlaySound(doubleGoldAudio);
                     }
                 }
                );
        }
        else
        {
            Debug.LogError("操作有误");

        }
    }


    private void backAnimComplete()
    {
        // Order matters: the coroutines are stopped and the state switched before the station
        // clone they work on is destroyed.
        stationCamera.enabled = false;
        StopAllCoroutines(); // the counting and building of an opening cut short

        if (Game.GetInstance().gameState == Game.e_gameState.StartOpen)
        {
            Game.GetInstance().SwitchToNextState();
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }

        GameObject.Destroy(stationClone);

    }

	/// <summary>
	/// Returns seconds since the Unix epoch in UTC, rounded to the nearest second by
	/// Convert.ToInt64 and then cast to int; for example, 90.7 seconds gives 91.
	/// </summary>
	private int CurTimeSpan(){
		
		DateTime nowDate = DateTime.UtcNow;
		TimeSpan ts = nowDate - new DateTime(1970, 1, 1, 0, 0, 0, 0);
		return (int)Convert.ToInt64(ts.TotalSeconds);
	}

}
