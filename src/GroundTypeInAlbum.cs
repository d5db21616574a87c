/*
 * Drives one ground-type entry in a horizontally scrolling album strip. initialise must run first:
 * it stores the ground type and the album, finds the ScrollRect three parents up, and draws the
 * sprite, the localized name and the lock state. An entry is selected while its trigger overlaps a
 * collider named "Collider". The strip is centered on the album's last selected entry by tweening
 * the parent, either after a fling slows down or when the entry's button is pressed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class GroundTypeInAlbum : MonoBehaviour
{
	[SerializeField] private Image groundTypeImage;
	[SerializeField] private GameObject lockedGameObject;
	[SerializeField] private Text groundTypeText;
	[SerializeField] private Text characterNumText;

	public GroundData.GroundType groundType;
	private GameUI_Album album;

	private ScrollRect scroll;
	private bool _isSelect;
	private bool _isMove;
	private float albumCameraVelocityX;
	private float _maxMagnitude;

	void LateUpdate(){
		// Does nothing while a touch is in progress or before initialise has found the scroll
		// view.
		if (!CLgameInput.Instance.isTouchEnded || scroll == null) {
			return;
		}
			
		if(scroll.velocity.magnitude>10f){
			_isMove = true;
		}

		// A fling is armed above 10 and ends below 9. Once it slows, the strip is stopped and
		// snapped to the selected entry over 0.5 seconds.
		if(scroll.velocity.magnitude < 9f && _isMove){
			_isMove = false;
			scroll.StopMovement();
			OnClickGroundTypeInAlbum(0.5f);
		}
	}

	public void initialise(GroundData.GroundType _groundType, GameUI_Album _album)
    {
        groundType = _groundType;
        album = _album;

		scroll = this.transform.parent.parent.parent.GetComponent<ScrollRect> ();

        groundTypeImage.sprite = groundType.sprite;
        groundTypeImage.color = isUnlocked() ? Color.white : Color.gray;
        groundTypeText.text = SmartLocalization.LanguageManager.Instance.GetTextValue(groundType.nameKey);
        lockedGameObject.SetActive(!isUnlocked());

		SelectGround (false);
    }

    private bool isUnlocked()
    {
        return groundType.IsUnlocked();
    }

    public void SelectGround(bool isSelect = true)
    {
		_isSelect = isSelect;
		if(isSelect){
			album.lastSelectGroundTypeInAlb = this.transform;
		}
		this.transform.localScale = isSelect ? new Vector3 (1.3f, 1.3f, 1.3f) : new Vector3 (1f, 1f, 1f);

		lockedGameObject.SetActive(!isUnlocked());
		groundTypeImage.color = isUnlocked() ? Color.white : Color.gray;

        album.ShowInGroundCharacter(groundType.unlockID,isSelect);
		this.groundTypeText.color = isSelect ? Color.green : Color.white;
    }


    public void OnClickGroundTypeInAlbumButton(float time = 0.1f){
		// Records this entry first, so the tween centers on it rather than on the previous
		// selection.
		album.lastSelectGroundTypeInAlb = this.transform;
		OnClickGroundTypeInAlbum(time);
	}

	public void OnClickGroundTypeInAlbum(float time = 0.1f)
    {
		// The parent's x becomes the negative of the selected entry's local x plus 20, so an entry
		// at x = 300 moves the parent to x = -280.
		Vector3 targetPos = new Vector3 (album.lastSelectGroundTypeInAlb.localPosition.x * -1f + 20f, this.transform.parent.localPosition.y, this.transform.parent.localPosition.z);
	
		Hashtable param = new Hashtable ();
		param.Add("easeType", iTween.EaseType.easeInOutSine);
		param.Add("time", time);
		param.Add("islocal", true);
		param.Add("position", targetPos);
		param.Add("oncomplete", "MoveToDone");
		param.Add ("oncompletetarget", this.transform.parent.gameObject);
		iTween.MoveTo (this.transform.parent.gameObject, param);
    }

	private void MoveToDone(){
	}

	void OnTriggerEnter2D(Collider2D coll) {
		if (coll.name == "Collider") {
			SelectGround ();
		}
	}

	void OnTriggerExit2D(Collider2D coll) {
		if (coll.name == "Collider") {
			SelectGround (false);
		}
	}
}
