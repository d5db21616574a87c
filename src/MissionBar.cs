/*
 * Displays one mission's text, progress, reward and stars for the mission level stored in save
 * data. It appends an x2 marker to the reward when the game-over mission screen fires
 * onWatchAdDone.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionBar : MonoBehaviour {

    [HideInInspector]
    public MissionsData.Mission mission;
    public Toggle tog;
    [SerializeField]
    Text describeTex;
    [SerializeField]
    GameObject[] star;
    [SerializeField]
    Text rewardNum;
    [SerializeField]
    GameObject doneIcon;

    int curMissionLv;
    string format = string.Empty;
    GameUI_GameOverMission gameOverMission;
    System.Action onWatchAdDone;
    /// <summary>
    /// The same delegate instance is removed in OnDestroy so the unsubscribe matches. Show rewrites
    /// rewardNum, which drops any x2 marker.
    /// </summary>
    void Awake()
    {
        gameOverMission = Game.GetInstance().gameUI_gameOverMission;
        onWatchAdDone = delegate()
        {
            rewardNum.text += "<color=#40F100FF>x2</color>";
        };
        gameOverMission.onWatchAdDone += onWatchAdDone;
    }
    void OnDestroy()
    {
        gameOverMission.onWatchAdDone -= onWatchAdDone;
    }
    public void Show(MissionsData.Mission _mis, MissionBarStyle barStyle = MissionBarStyle.Defual)
    {
        curMissionLv = CLsaveData_tw.Instance.curMissionLv;
        mission = _mis;
        rewardNum.text = mission.rewardList[curMissionLv].ToString();
        doneIcon.SetActive(false);
        describeTex.color = Color.white;
        // Arguments are {0} target, {1} condition text, {2} saved progress and {3} target.
        // Progress 3 of 10 renders as (3/10) with the 3 in green.
        format = mission.nameKey + "(<color=#37D000FF>{2}</color>/{3})";
        // A saved value of exactly -100 drops the progress suffix, shows the done icon and turns
        // the text gold.
        if (CLsaveData_tw.Instance.activeMissions[mission.id] == -100f)
        {
            format = mission.nameKey;
            doneIcon.SetActive(true);
            describeTex.color = new Color32(240, 188, 60, 255);
        }
        describeTex.text = string.Format(format, mission.targeList[curMissionLv], mission.GetConditionDescribe(), CLsaveData_tw.Instance.activeMissions[mission.id], mission.targeList[curMissionLv]);
        rewardNum.text = mission.rewardList[curMissionLv].ToString();
        if (barStyle != MissionBarStyle.GameOverUI)
        {
            // Counts down to 1, so star[0] is never touched. With three stars and level 1, only
            // star[2] is hidden, and nothing here turns stars back on.
            for (int i = star.Length - 1; i > 0; i--)
            {
                if (i > curMissionLv)
                {
                    star[i].SetActive(false);
                }
            }
        }
        else
        {
            rewardNum.transform.parent.gameObject.SetActive(CLsaveData_tw.Instance.activeMissions[mission.id] == -100f);
        }

        if (tog != null)
        {
            tog.isOn = false;
            tog.gameObject.SetActive(false);
        }

    }
}
