/*
 * Runs the free gift reveal, starting with Show, which picks a gift from GameManager's freeGifts.
 * Show then builds a gift box holding the chosen prize under freeGiftContents and starts the box's
 * open animation. Animation events then call OnGiftRevealed, which shows the localized name and
 * applies the reward through CLsaveData. They also call OnGiftFinished, which records and saves
 * the collection and moves the game to GameOver_End. currentFreeGift carries the chosen gift
 * between these steps, so Show must run before either callback.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_FreeGift : MonoBehaviour
{
  public GameObject freeGiftUI;
  public Text freeGiftText1;
  public Text freeGiftText2;

  public GameObject freeGiftCamera;
  public GameObject freeGiftContents;

  [Header("Prefabs")]
  public GameObject prefab_free_gift_box;

  public AudioClip freeGiftOpenSound;
  public AudioClip freeGiftMoneySound;

  private CLfreeGifts.FreeGift currentFreeGift;

  public void _Start ()
  {
    Hide ();
  }

  public void Show ()
  {
    freeGiftUI.SetActive (true);
    freeGiftText1.text = string.Empty;
    freeGiftText2.text = string.Empty;

    // Remove the previous contents, if any
    {
      // Object.Destroy takes effect at the end of the frame, so earlier gift objects disappear on
      // the next frame rather than immediately.
      int childCount = freeGiftContents.transform.childCount;
      for (int i = childCount - 1; i >= 0; --i) {
        Object.Destroy (freeGiftContents.transform.GetChild (i).gameObject);
      }
    }

    currentFreeGift = GameManager.GetInstance ().freeGifts.ChooseFreeGift ();

    // The box is reparented with worldPositionStays false below, so these values become its local
    // position and rotation inside freeGiftContents.
    Vector3 freeGiftSpawnPoint = new Vector3 (0.0f, 0.0f, 0.0f);
    Vector3 freeGiftRotationPoint = new Vector3 (0.0f, 0.0f, 0.0f);

    int freeGiftLayer = LayerMask.NameToLayer ("Free Gift");

    GameObject freeGift = Instantiate (prefab_free_gift_box, freeGiftSpawnPoint, Quaternion.identity) as GameObject;
    Animator giftAnimator = freeGift.GetComponent<Animator> ();
    freeGift.transform.SetParent (freeGiftContents.transform, false);
    freeGift.transform.localEulerAngles = freeGiftRotationPoint;
    freeGift.layer = freeGiftLayer;
    // Only direct children get the layer; deeper descendants keep whatever layer the prefab gives
    // them.
    for (int i = 0; i < freeGift.transform.childCount; ++i) {
      freeGift.transform.GetChild (i).gameObject.layer = freeGiftLayer;
    }

    // Get the location for where to put the gift
    Transform giftLocator = freeGift.transform.Find ("Gift Locator");

    freeGift = Instantiate (currentFreeGift.prefab); // important to not pass parent as second argument, because then it's localPosition becomes an issue, easier just using SetParent (although don't know exactly why this is needed...)
    // The prize sits at the locator's local origin, so it appears wherever the box prefab places
    // Gift Locator.
    freeGift.transform.SetParent (giftLocator, false);
    freeGift.layer = freeGiftLayer;
    for (int i = 0; i < freeGift.transform.childCount; ++i) {
      freeGift.transform.GetChild (i).gameObject.layer = freeGiftLayer;
    }

    freeGiftCamera.SetActive (true);
    freeGiftContents.SetActive (true);
    // The open animation drives the rest of the sequence through its events.
    giftAnimator.SetTrigger ("open");
    Game.GetInstance ().uiAudioSource.PlayOneShot (freeGiftOpenSound);
  }

  public void Hide ()
  {
    freeGiftUI.SetActive (false);
    freeGiftCamera.SetActive (false);
    freeGiftContents.SetActive (false);
  }

  // Callback from animation event - see 'Gift opens ND child gift anim' on FreeGift
  public void OnGiftRevealed ()
  {
    string freeGiftName;
    // For coins the localized name is a format string whose placeholder receives the coin count
    // from parameter.
    if (currentFreeGift.type == CLfreeGifts.e_freeGiftType.Coins) {
      // special case where we pass the parameter (number of coins) into the string
      freeGiftName = string.Format (LanguageManager.Instance.GetTextValue (currentFreeGift.nameKey), CLutil.FormatInteger (currentFreeGift.parameter));
    } else {
      freeGiftName = LanguageManager.Instance.GetTextValue (currentFreeGift.nameKey);
    }
    
    string freeGiftSubtitle;
    // A null key is not equal to string.Empty, so only an empty key skips the lookup.
    if (currentFreeGift.subtitleKey != string.Empty) {
      freeGiftSubtitle = LanguageManager.Instance.GetTextValue (currentFreeGift.subtitleKey);
    } else {
      freeGiftSubtitle = string.Empty;
    }

    freeGiftText1.text = freeGiftName;
    freeGiftText2.text = freeGiftSubtitle;

    switch (currentFreeGift.type) {

      // An unrecognised type is logged and grants nothing.
      default:
        Debug.LogError ("OnGiftRevealed: invalid type " + (int)currentFreeGift.type);
        break;

      case CLfreeGifts.e_freeGiftType.Coins:
        Game.GetInstance ().uiAudioSource.PlayOneShot (freeGiftMoneySound);
        CLsaveData.GetInstance ().AddMoney (currentFreeGift.parameter, true, false);
        break;

      case CLfreeGifts.e_freeGiftType.ExtraCarriage:
        // When the current train cannot take another carriage, the gift is still shown but grants
        // nothing.
        if (CLsaveData.GetInstance ().currentTrain.CanAddCarriage ()) {
          CLsaveData.GetInstance ().AddCarriage (CLsaveData.GetInstance ().currentTrain);
        }
        break;

      case CLfreeGifts.e_freeGiftType.TimedCoinMultiplier:
        CLsaveData.GetInstance ().SetTemporaryCoinMultiplier (currentFreeGift.parameter2, currentFreeGift.parameter); // boost, hours
        break;

      case CLfreeGifts.e_freeGiftType.TrainRefuel:
        CLsaveData.GetInstance ().Refuel (CLsaveData.GetInstance ().currentTrain);
        break;

      case CLfreeGifts.e_freeGiftType.TrainRepair:
        CLsaveData.GetInstance ().Repair (CLsaveData.GetInstance ().currentTrain);
        break;

    }
  }

  public void OnGiftFinished ()
  {
    CLsaveData.GetInstance ().RecordCollectFreeGift ();
    CLsaveData.GetInstance ().Save ();

    // Cleared after saving; the next Show chooses a fresh gift.
    currentFreeGift = null;

    // The state changes only while the game is still in FreeGift; otherwise the error is logged
    // and the state is left unchanged.
    if (Game.GetInstance ().gameState == Game.e_gameState.FreeGift) {
      Game.GetInstance ().SetGameState (Game.e_gameState.GameOver_End);
    } else {
      Debug.LogError ("This shouldn't happen");
    }
  }

}
