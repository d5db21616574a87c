/*
 * Runs the animated missions screen. Show lays out the active missions, and RefreshShow sets the
 * bottom button's text from the missionWuxian save flag. With that flag, pressing the button moves
 * buttonState through a small state machine: below 3 it adds a mission; at 3 it enters replace
 * mode with toggles (state 4); selecting a toggle moves it to 5; pressing again replaces each
 * toggled mission. Without the flag, the button opens the purchase dialog. Closing clears the
 * animator's onscreen flag, and the disappear callback switches to the state given by
 * SetCloseGameState.
 */
using UnityEngine;

public class GameUI_Missions : MonoBehaviour
{
    [SerializeField]
    UnityEngine.Animator animator;
    [SerializeField]
    private MissionBar[] missionsBar;

    [SerializeField]
    private UnityEngine.UI.Button buttomBtn;

    [SerializeField]
    private UnityEngine.UI.Text buttomBtn_text;

    [SerializeField]
    private UnityEngine.UI.Text buttomBtn_text_android;

    [SerializeField]
    private GameObject adIcon;

    [SerializeField]
    private  UnityEngine.UI.Text refreshCountdownText;

    /// <summary>
    /// 0 to 3 is the active mission count; 4 is replace mode with nothing selected; 5 is replace
    /// mode with at least one toggle on.
    /// </summary>
    private int buttonState;

    private Game.e_gameState closeGameState;

    private string timeFormat;

    private int autoAddMissionNum;

    public void _Start ()
    {
      Hide ();
    }

    public void Show ()
    {
      Debug.LogError ("--------mission ui Show");
      this.gameObject.SetActive (true);
      for (int i = 0; i < missionsBar.Length; i++)
        missionsBar [i].gameObject.SetActive (false);
      // OnCloseButtonPressed reads this flag to ignore repeated close presses during the exit
      // animation.
      this.animator.SetBool ("onscreen", true);
      timeFormat = "任务下次刷新时间\n{0}";
      RefreshShow ();      
    }

    private void RefreshShow ()
    {
      var list = MissionsManager.Instance._activeMission;
      buttonState = list.Count;
      // Re-enabled here because replace mode (state 4) turns the button off.
      this.buttomBtn.interactable = true;
      for (int i = 0; i < list.Count; i++) {
        if (i >= missionsBar.Length) {
          return;
        }
        missionsBar [i].gameObject.SetActive (true);
        missionsBar [i].Show (list [i], MissionBarStyle.Defual);
      }
      this.refreshCountdownText.transform.parent.gameObject.SetActive (list.Count < 3);
      buttomBtn_text.gameObject.SetActive (false);
      adIcon.SetActive (false);
      buttomBtn_text_android.gameObject.SetActive (true);
      // With missionWuxian the text depends on whether slots are full, and the countdown container
      // is forced hidden even if a slot is free.
      if (CLsaveData.GetInstance ().missionWuxian) {
        if (list.Count == 3) {
          this.buttomBtn_text_android.text = "更换一个任务";
        } else if (list.Count < 3) {
          this.buttomBtn_text_android.text = "立即获得一个任务";
        }
        this.refreshCountdownText.transform.parent.gameObject.SetActive (false);
      } else {
        IapAndroidData.IpaAndroidItem yongjiuMissionReward = GameManager.GetInstance ().iapAndroidData.getIpaAndroidItem (IapAndroidData.IapAndroidLabel.renwuwuxian);
        buttomBtn_text_android.text = string.Format (SmartLocalization.LanguageManager.Instance.GetTextValue ("gameover.yongjiuGetMission"), yongjiuMissionReward.price);
        refreshCountdownText.text = string.Format (timeFormat, CLutil.Format_HHMMSS_TW (MissionsManager.Instance.GetRefreshTime ()));
        refreshCountdownText.text = refreshCountdownText.text.Replace ("\\n", "\n");
      }
    }

    /// <summary>
    /// Unlike the game-over panel, the countdown text and automatic adds run regardless of
    /// missionWuxian. Each automatic add restarts missionRefreshTime, so later frames return 0
    /// until another 7200 seconds pass.
    /// </summary>
    public void _Update ()
    {
      if (buttonState < 3) {
        refreshCountdownText.text = string.Format (timeFormat, CLutil.Format_HHMMSS_TW (MissionsManager.Instance.GetRefreshTime ()));
        refreshCountdownText.text = refreshCountdownText.text.Replace ("\\n", "\n");
      }
      autoAddMissionNum=MissionsManager.Instance.GetAutoAddMissionNum();
      for (int i = 0; i < autoAddMissionNum; i++)
        if (MissionsManager.Instance.OnAddActiveMission ())
          RefreshShow ();
    }

    /// <summary>
    /// Only states 4 and 5 react to toggles, moving between them as the selection becomes non-empty
    /// or empty; in other states this just plays the click sound.
    /// </summary>
    public void ToggleChanged ()
    {
      Game.GetInstance ().PlayDefaultButtonSound ();
      var anySelected = false;
      for (int i = 0; i < missionsBar.Length; i++) {
        if (missionsBar [i].tog.isOn) {
          anySelected = true;
        }
      }
      if (anySelected) {
        if (buttonState == 4) {
          buttonState = 5;
          this.buttomBtn_text_android.text = "确定";
          this.buttomBtn.interactable = true;
        }
      } else {
        if (buttonState == 5) {
          buttonState = 4;
          this.buttomBtn_text_android.text = "请先选择想替换的任务";
          this.buttomBtn.interactable = false;
        }
      }
    }

    public void OnPressBottomButton ()
    {
      Game.GetInstance ().PlayDefaultButtonSound ();
      if (CLsaveData.GetInstance ().missionWuxian) {
        if (buttonState < 3) {
          if (MissionsManager.Instance.OnAddActiveMission (false))
            RefreshShow ();
        } else if (buttonState == 3) {
          buttonState = 4;
          this.buttomBtn_text_android.text = "请先选择想替换的任务";
          for (int i = 0; i < missionsBar.Length; i++)
            missionsBar [i].tog.gameObject.SetActive (true);
          this.buttomBtn.interactable = false;
        } else if (buttonState == 5) {
          // Each checked bar's mission is swapped for a new random one; a replace id bypasses the
          // three-slot limit. RefreshShow then sets buttonState back to the count, which leaves
          // replace mode.
          for (int i = 0; i < missionsBar.Length; i++) {
            if (missionsBar [i].tog.isOn) {
              MissionsManager.Instance.OnAddActiveMission (false, missionsBar [i].mission.id);
            }
          }
          RefreshShow ();
        }
      } else {
        // On a confirmed purchase only the display is refreshed; nothing in this callback adds a
        // mission.
        Game.GetInstance ().sencondComfirm.ShowSencondComfirm (IapAndroidData.IapAndroidLabel.renwuwuxian, (bool ret) => {
          if (ret) {
            RefreshShow ();
          }
        });
      }

    }

    /// <summary>
    /// Adds one new mission on a successful result, without replacing anything.
    /// </summary>
    private void HandleShowVideoResult_replace (bool result)
    {
      if (result == true) {
        if (MissionsManager.Instance.OnAddActiveMission (false)) {
          RefreshShow ();
        }
      }
    }

    /// <summary>
    /// Replaces each toggled mission on a successful result, like state 5 of the bottom button.
    /// </summary>
    private void HandleShowVideoResult_add (bool result)
    {
      if (result == true) {
        for (int i = 0; i < missionsBar.Length; i++) {
          if (missionsBar [i].tog.isOn) {
            MissionsManager.Instance.OnAddActiveMission (false, missionsBar [i].mission.id);
          }
        }
        RefreshShow ();
      }
    }

    public void Hide ()
    {
      this.gameObject.SetActive (false);
    }

    public void SetCloseGameState (Game.e_gameState _closeGameState)
    {
      closeGameState = _closeGameState;
    }

    public void HandleBackButton ()
    {
      // Back presses within the first half second of the current game state are ignored.
      if (Game.GetInstance ().gameStateAge > 0.5f)
        OnCloseButtonPressed ();
    }

    public void OnCloseButtonPressed ()
    {
      if (this.animator.GetBool ("onscreen")) {
        Game.GetInstance ().PlayDefaultButtonSound ();
        Game.GetInstance ().SetNextGameState (this.closeGameState);
        this.animator.SetBool ("onscreen", false);
      }
    }

    /// <summary>
    /// Switches to the state queued by OnCloseButtonPressed only while the game is still in the
    /// Missions state; otherwise it only logs an error.
    /// </summary>
    private void onDisappearAnimationCompleted ()
    {
      if (Game.GetInstance ().gameState == Game.e_gameState.Missions) {
        Game.GetInstance ().SwitchToNextState ();
      } else {
        Debug.LogError ("This shouldn't happen");
      }
    }
}
