/*
 * Shows one ground type as a row in a list and handles its button. initialise picks one of three
 * states (coming soon, unlocked or locked), and a tutorial row swaps in its own sprite and name;
 * the selected row gets selectedTextColor. Pressing the row selects an unlocked type, or buys a
 * locked one when the money suffices and then selects it, or else opens the store.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GroundTypePanel : MonoBehaviour {
	public Image groundTypeImage;
	public GameObject groundTypeLockedImage;
	public Text groundTypeText;
	public GameObject groundTypeBuyButton;
	public Text groundTypeBuyButtonText;
	public Color lockedColor;
    public Color selectedTextColor;

	int groundTypeNum;

	[Header("Tutorial")]
	public string tutorialNameKey;
	public Sprite tutorialSprite;
	bool tutorial = false;

	bool comingSoon = false;

	GroundData.GroundType groundType;

	/// <summary>
	/// A type counts as unlocked only when it is enabled and the save has its unlockID, so a
	/// disabled type shows as a locked row with a buy button.
	/// </summary>
	bool isUnlocked() {
		return (groundType.enabled && CLsaveData.GetInstance().IsUnlocked(groundType.unlockID));
	}

	bool isSelected() {
		return ((Game.GetInstance().startGroundType == groundTypeNum) && (Game.GetInstance().isTutorial == tutorial));
	}

	public void initialise(int _groundTypeNum, GroundData.GroundType _groundType, bool _tutorial, bool _comingSoon) {
		groundTypeNum = _groundTypeNum;
		tutorial = _tutorial;
		comingSoon = _comingSoon;
		groundType = _groundType;

		if (comingSoon) {
			groundTypeText.text = "?????????";
		} else if (tutorial) {
			groundTypeImage.sprite = tutorialSprite;
			groundTypeText.text = LanguageManager.Instance.GetTextValue(tutorialNameKey);
		} else {
			groundTypeImage.sprite = groundType.sprite;
			groundTypeText.text = LanguageManager.Instance.GetTextValue(groundType.nameKey);
		}

		groundTypeText.color = (isSelected () && (!comingSoon)) ? selectedTextColor : Color.white;

		RectTransform textRT = groundTypeText.rectTransform;
		// The text's right offset makes room for the buy button: -147 while the button shows, and
		// -15 when it is hidden.
		if (comingSoon) {
			GetComponent<Button>().interactable=false;

			groundTypeImage.color = Color.white;
			groundTypeImage.GetComponent<Button>().interactable=false;

			groundTypeLockedImage.SetActive(false);
			textRT.offsetMax = new Vector2(-147f, textRT.offsetMax.y);

			groundTypeBuyButton.SetActive(true);
			groundTypeBuyButton.GetComponent<Button>().interactable=false;
			groundTypeBuyButtonText.text=LanguageManager.Instance.GetTextValue("Unlocks.ComingSoon");


		} else if (isUnlocked ()) {
			groundTypeImage.color = Color.white;

			groundTypeLockedImage.SetActive(false);
			textRT.offsetMax = new Vector2(-15, textRT.offsetMax.y);

			groundTypeBuyButton.SetActive(false);
		} else {
			groundTypeImage.color = lockedColor;

			groundTypeLockedImage.SetActive(true);
			textRT.offsetMax = new Vector2(-147, textRT.offsetMax.y);

			groundTypeBuyButton.SetActive(true);
			string buyTextFormat = LanguageManager.Instance.GetTextValue("TrainPanel.BuyButtonTextFormat");
			groundTypeBuyButtonText.text = string.Format(buyTextFormat, CLutil.FormatCost(groundType.unlockCost));
		}
	}

	public void OnSelectOrBuyButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

        // A coming-soon row only plays the button sound.
        if (comingSoon) {
			//  Do nothing
		} else if (isUnlocked ()) {
			// Select ground type
			CLsaveData.GetInstance ().RecordGroundUnlocked (groundType.unlockID);
			CLsaveData.GetInstance ().Save ();
			Game.GetInstance().gameUI_groundTypesScreen.OnSelectGroundType(groundTypeNum, tutorial);
		} else {
			// Buy ground type
			CLsaveData saveData = CLsaveData.GetInstance ();
            Debug.Log("BUY");
			int unlockCost = groundType.unlockCost;
			if (saveData.money >= unlockCost) {
				// The spend is logged before RemoveMoney, so the running total passed is the old
				// total plus this cost.
				GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordSpend (
					unlockCost,
					"Buy Environment",
					"Buy " + groundType.editorLabel,
					CLsaveData.GetInstance().totalMoneyRemoved + unlockCost
				);

				saveData.RemoveMoney (unlockCost);
				saveData.Unlock (groundType.unlockID);
				saveData.RecordGroundUnlocked(groundType.unlockID);
				saveData.Save ();

				// After buying, the row is selected at once, as in the unlocked branch.
				Game.GetInstance().gameUI_groundTypesScreen.OnSelectGroundType(groundTypeNum, tutorial);
			} else {
				Game.GetInstance().gameUI_store.Show(1);
			}
		}
	}
}
