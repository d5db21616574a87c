/*
 * Keeps a stack of open modal dialogs. Each dialog is built from a prefab under dialogContainerUI,
 * and the stack records its kind and the caller's button actions. Each CLdialog or CLratingDialog
 * gets one of the manager's own dismissal callbacks instead of the caller's action. When a button
 * fires, that callback finds the entry by its GameObject, runs the stored action (or the default
 * button sound when none was given) and removes the entry. TryToDismissDialog sends a back press
 * to the most recently shown dialog, and _Start must run before any other method because it
 * creates the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameUI_DialogManager : MonoBehaviour
{
  public GameObject dialogContainerUI;

  [Header("Prefabs")]
  public GameObject prefab_dialog_1_button;
  public GameObject prefab_dialog_2_buttons;
  public GameObject prefab_dialog_rating;
  public GameObject prefab_dialog_tutorial;
  public GameObject prefab_dialog_tutorial_2;

  /// <summary>
  /// Ordered oldest to newest, so the last element is the topmost dialog; null until _Start runs.
  /// </summary>
  private List<DialogListEntry> dialogList;

  public void _Start ()
  {
    dialogList = new List<DialogListEntry> (5);
  }

  public bool IsDialogVisible ()
  {
    return dialogList.Count > 0;
  }

  /// <summary>
  /// Returns true whenever any dialog is open, so a back press counts as handled even when the
  /// dialog refuses to close or is a rating dialog; false only when the list is empty.
  /// </summary>
  public bool TryToDismissDialog ()
  {
    if (dialogList.Count > 0) {
      DialogListEntry entry = dialogList [dialogList.Count - 1];

      switch (entry.dialogType) {

      case e_dialogType.Standard:
      case e_dialogType.TwoButton:
        {
          CLdialog dialog = entry.dialog.GetComponent<CLdialog> ();

          // Dismissing goes through the same path as the first button, so its action runs and
          // OnDefaultDialogDismissed_action1 removes the entry.
          if (dialog.CanDismiss ()) {
            dialog.OnButton1Pressed ();
          }
        }
        return true;

      case e_dialogType.Rating:
        // ignore back button
        return true;
      }
    }

    return false;
  }
  public void ShowStandardDialog (string message, string dismissButtonText, CLdialog.ButtonAction dismissButtonAction, bool hideBackground = false)
  {
    GameObject newDialog = Instantiate (prefab_dialog_1_button) as GameObject;
    // The caller's action is stored here while the dialog receives
    // OnDefaultDialogDismissed_action1, so running the action and updating the list happen in one
    // place.
    DialogListEntry dialogEntry = new DialogListEntry (e_dialogType.Standard, newDialog, dismissButtonAction, null);
    dialogList.Add (dialogEntry);

    CLdialog dialog = newDialog.GetComponent<CLdialog> ();
    dialog.Setup_1button (message, dismissButtonText, OnDefaultDialogDismissed_action1, hideBackground);

    // Passing false keeps the prefab's local layout instead of its world position when moved under
    // the container.
    newDialog.transform.SetParent (dialogContainerUI.transform, false);
  }

  public void ShowTutorialDialog (string message, string dismissButtonText, CLdialog.ButtonAction dismissButtonAction, bool hideBackground = false, bool topOfScreen = false)
  {
    GameObject newDialog = Instantiate (topOfScreen ? prefab_dialog_tutorial_2 : prefab_dialog_tutorial) as GameObject;
    DialogListEntry dialogEntry = new DialogListEntry (e_dialogType.Standard, newDialog, dismissButtonAction, null);
    dialogList.Add (dialogEntry);

    CLdialog dialog = newDialog.GetComponent<CLdialog> ();
    dialog.Setup_1button_slow (message, dismissButtonText, OnDefaultDialogDismissed_action1, hideBackground);

    newDialog.transform.SetParent (dialogContainerUI.transform, false);
  }

  public void Show2ButtonDialog (string message, string button1Text, CLdialog.ButtonAction button1Action, string button2Text, CLdialog.ButtonAction button2Action)
  {
    GameObject newDialog = Instantiate (prefab_dialog_2_buttons) as GameObject;
    // Both actions are stored; each button reports back through its own callback, so the matching
    // action runs.
    DialogListEntry dialogEntry = new DialogListEntry (e_dialogType.Standard, newDialog, button1Action, button2Action);
    dialogList.Add (dialogEntry);

    CLdialog dialog = newDialog.GetComponent<CLdialog> ();
    dialog.Setup_2buttons (message, button1Text, OnDefaultDialogDismissed_action1, button2Text, OnDefaultDialogDismissed_action2);

    newDialog.transform.SetParent (dialogContainerUI.transform, false);
  }

  public void ShowRatingDialog ()
  {
    GameObject newDialog = Instantiate (prefab_dialog_rating) as GameObject;
    // No actions are stored; dismissing a rating dialog only removes its entry.
    DialogListEntry dialogEntry = new DialogListEntry (e_dialogType.Rating, newDialog, null, null);
    dialogList.Add (dialogEntry);

    CLratingDialog dialog = newDialog.GetComponent<CLratingDialog> ();
    dialog.Setup (OnRatingDialogDismissed);

    newDialog.transform.SetParent (dialogContainerUI.transform, false);
  }

  private void defaultDialogButtonAction ()
  {
    Game.GetInstance ().PlayDefaultButtonSound ();
  }

  /// <summary>
  /// Entries are matched by reference to the GameObject the dialog passes back. The break right
  /// after Remove is needed because enumerating a modified List throws. If nothing matches, nothing
  /// happens.
  /// </summary>
  void OnDefaultDialogDismissed_action1 (GameObject dialog)
  {
    foreach (DialogListEntry e in dialogList) {
      if (e.dialog == dialog) {
        if (e.action1 != null) {
          e.action1 ();
        } else {
          defaultDialogButtonAction (); 
        }
        dialogList.Remove (e);
        break;
      }
    }
  }

  void OnDefaultDialogDismissed_action2 (GameObject dialog)
  {
    foreach (DialogListEntry e in dialogList) {
      if (e.dialog == dialog) {
        if (e.action2 != null) {
          e.action2 ();
        } else {
          defaultDialogButtonAction ();
        }
        dialogList.Remove (e);
        break;
      }
    }
  }

  void OnRatingDialogDismissed (GameObject dialog)
  {
    foreach (DialogListEntry e in dialogList) {
      if (e.dialog == dialog) {
        dialogList.Remove (e);
        break;
      }
    }
  }

  enum e_dialogType
  {
    Standard,
    TwoButton,
    Rating,

  }

  struct DialogListEntry
  {
    public e_dialogType dialogType;

    public GameObject dialog;

    public CLdialog.ButtonAction action1;
    public CLdialog.ButtonAction action2;

    public DialogListEntry (e_dialogType _dialogType, GameObject _dialog, CLdialog.ButtonAction _action1, CLdialog.ButtonAction _action2)
    {
      dialogType = _dialogType;
      dialog = _dialog;
      action1 = _action1;
      action2 = _action2;
    }

  }

}
