/*
 * Shows the pause overlay with one mission bar per active mission. Unless ad removal is owned, it
 * also requests an interstitial.
 */
using UnityEngine;

public class GameUI_Pause : MonoBehaviour
{
    public GameObject pauseBackground;
    [SerializeField]
    MissionBar[] missionsBar;

    public void _Start()
    {
        Hide();
    }

	public void Show() {
        pauseBackground.SetActive(true);
        // All bars are hidden first so none from a longer earlier list stay on. With four missions
        // and three bars, only the first three are shown.
        for (int i = 0; i < missionsBar.Length; i++)
        {
            missionsBar[i].gameObject.SetActive(false);
        }
        var _list = MissionsManager.Instance._activeMission;
        for (int i = 0; i < _list.Count; i++)
        {
            if (i >= missionsBar.Length)
            {
                break;
            }
            missionsBar[i].gameObject.SetActive(true);
            missionsBar[i].Show(_list[i]);
        }
        if (!CLsaveData.GetInstance().disableAdsOwned)
        {
            AdsManager.Instance.ShowGeneralInterstitial(null, cpAdsMode.PauseScreen);
        }
	}
	
	public void Hide() {
        
        pauseBackground.SetActive(false);
	}

}
