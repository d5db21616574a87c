/*
 * Runs the passenger album. There is one container per enabled ground type under albumContents,
 * filled on first view with that map's passenger models spaced one unit apart, and an orthographic
 * camera pans across them by drag with snapping. _Start must run before the other methods;
 * ShowInGroundCharacter then fills displayOrder and the x range that _Update uses to map the
 * camera's x to a passenger. From that passenger, _Update refreshes the name, new tag, rare marker
 * and pair-select button. A pair selection is written to save data as trySelectCharaterId, and
 * closing the album routes to Loading when that selection changed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using type = CharacterTypes.CharacterPair;

public class GameUI_Album : MonoBehaviour
{
	public int[] characterDisplayOrder=null;
	public GameObject albumUI = null;
	public GameObject albumCamera=null;
	public GameObject albumContents=null;
	public Text albumSubtitleText=null;
	public Text albumCharacterNameText=null;
	public Text albumCharacterNewText=null;
	public Material albumHiddenCharacterMaterial;
	public AudioClip nameAppearSound=null;

    /// <summary>
    /// Model looked up by character ID; it is reassigned to the open tab's instance whenever a tab
    /// opens.
    /// </summary>
    private Dictionary<int, GameObject> albumCharacter = new Dictionary<int, GameObject>();
    /// <summary>
    /// Each character's own material, kept from its first instance so that hidden models can be
    /// revealed later.
    /// </summary>
    private Dictionary<int, Material> characterMaterial = new Dictionary<int, Material>();
    /// <summary>
    /// One container per enabled ground type, keyed by its unlock ID.
    /// </summary>
    private Dictionary<int, GameObject> albumParent = new Dictionary<int, GameObject>();

    private Material albumShowCharacterMaterial;
    private CharacterTypes characterTypes=null;
    /// <summary>
    /// Camera x of the first slot. Slot i sits at albumMinX + i, and albumMaxX marks the last slot.
    /// </summary>
    private float albumMinX;
    private float albumMaxX;
    private bool playerIsMovingAlbum = false;
    private Vector2 lastAlbumTouchPos;
    private float lastAlbumTouchTime;
    private float albumCameraTargetX;
    private float albumCameraVelocityX;
    private float lastAlbumPosX;

    [SerializeField]
    private GameObject rareObject;
    [SerializeField]
    private Text selectLab;
    [SerializeField]
    private Button selectButton;
    [SerializeField]
    private GroundTypeInAlbum groundTypePrefab;
    [SerializeField]
    private Transform groundParent;
    public Transform lastSelectGroundTypeInAlb;
    private int[] displayOrder;
    private int numNewCharacters;
    private GroundData groundData = null;
    /// <summary>
    /// Passenger IDs of the open tab, in slot order.
    /// </summary>
    private int[] chas = new int[0];

    private CLpurchaseManager purchaseMgr = null;
    /// <summary>
    /// IAP entry found for the last character passed to ActiveSelectButton; the purchase handler
    /// compares against it.
    /// </summary>
    private CLpurchaseManager.IAPinfo iapInfo = null;

	/// <summary>
	/// Placeholders: {0} is the ground's localized name, {1} the number of passengers on that map,
	/// and {2} how many of them have been dropped off.
	/// </summary>
	private string albumSubtitleFormat= "<color=#3EE900FF>{0}</color>共{1}个乘客，已经收集<color=#44FF00FF>{2}</color>个";
    private int _curSelectCharacterId = -1;
    private int _lastSelectCharacterId = -1;
	private Game.e_gameState closeGameState = Game.e_gameState.StartScreen;
    /// <summary>
    /// Set when a tab opens, so that _Update refreshes the name and button even if the camera stays
    /// on the same slot.
    /// </summary>
    private bool forceRefresh = false;
    private GameObject curTabParent;
    public void _Start()
    {
        groundData = Game.GetInstance().groundData;
        purchaseMgr = Game.GetInstance().purchaseManager;
        albumParent.Clear();
        GroundData.GroundType ground = null;
      
        // Duplicate unlock IDs among enabled ground types would make Dictionary.Add throw.
        for (int i = 0; i < groundData.groundTypes.Length; i++)
        {
            ground = groundData.groundTypes[i];
            if (ground.enabled)
            {
                GameObject parent = new GameObject();
                parent.name = ground.unlockID.ToString();
               

                parent.transform.SetParent(albumContents.transform, false);
                albumParent.Add(ground.unlockID, parent);
               
                // Each enabled ground also gets a tab item under groundParent, which is given this
                // album to call back into.
                GroundTypeInAlbum groundtypeItem= Instantiate(groundTypePrefab) as GroundTypeInAlbum;
                groundtypeItem.transform.parent = groundParent;
                groundtypeItem.initialise(ground,this);

            }
        }
        characterTypes = GameManager.GetInstance().characterTypes;
        albumMinX = 1000f;
        Hide();

        // When a purchase matches the IAP entry looked up for the character now under the camera,
        // this refreshes the button, reveals that character's material and adds a non-bouncing
        // RotateAndBounce.
        Game.GetInstance().purchaseManager.OnPurchaseSucceeded += (CLpurchaseManager.IAPinfo _iapInfo) =>
        {
            if (iapInfo != null && iapInfo == _iapInfo)
            {
                ActiveSelectButton(_curSelectCharacterId);
                MeshRenderer characterMeshRenderer = albumCharacter[_curSelectCharacterId].GetComponent<MeshRenderer>();
                if (characterMeshRenderer != null)
                {
                    characterMeshRenderer.material = characterMaterial[_curSelectCharacterId];
                }
                if (albumCharacter[_curSelectCharacterId].GetComponent<RotateAndBounce>() == null)
                {
                    RotateAndBounce rotateAndBounce = albumCharacter[_curSelectCharacterId].AddComponent<RotateAndBounce>();
                    rotateAndBounce.bounceAmount = 0;
                }
            }
        };
    }
    
    public void ShowInGroundCharacter(int groundUnlockId,bool isShow)
    {
       
        // Only the open tab's container is touched here; closing a tab just deactivates its
        // container and stops.
        curTabParent = albumParent[groundUnlockId];
        curTabParent.SetActive(isShow);
        if (!isShow) return;

        chas = GameManager.GetInstance().mapUnlockData.GetMapAllPassengers(groundUnlockId, false);
        InitCharacterItem(chas);
        displayOrder = null;
        displayOrder = new int[chas.Length];
        for (int i = 0; i < chas.Length; ++i)
        {
            if (albumCharacter.ContainsKey(chas[i]))
            {
                // The open tab's own copy is the one looked up by ID while the tab shows.
                albumCharacter[chas[i]] = curTabParent.transform.GetChild(i).gameObject;
                int timesDroppedOffI = CLsaveData.GetInstance().GetPassengerTimesDroppedOff(chas[i]);
                MeshRenderer characterMeshRenderer = albumCharacter[chas[i]].GetComponent<MeshRenderer>();
                // A character never dropped off is drawn with the hidden material, but with the
                // character's own texture copied in.
                if (timesDroppedOffI <= 0)
                {
                    if (characterMeshRenderer != null)
                    {
                        characterMeshRenderer.material = albumHiddenCharacterMaterial;
                    }
                    characterMeshRenderer.material.mainTexture = characterMaterial[chas[i]].mainTexture;
                }
                else
                {
                    // A character dropped off at least once gets its stored material back and
                    // spins. RotateAndBounce is added only if absent, so reopening the tab does
                    // not stack it.
                    if (characterMeshRenderer != null)
                    {
                        characterMeshRenderer.material = characterMaterial[chas[i]];
                    }
                    if (albumCharacter[chas[i]].GetComponent<RotateAndBounce>() == null)
                    {
                        RotateAndBounce rotateAndBounce = albumCharacter[chas[i]].AddComponent<RotateAndBounce>();
                        rotateAndBounce.bounceAmount = 0;
                    }
                }
                displayOrder[i] = chas[i];
                forceRefresh = true;
            }
        }
		albumSubtitleText.text = string.Format (albumSubtitleFormat,SmartLocalization.LanguageManager.Instance.GetTextValue(groundData.GetGroundType (groundUnlockId).nameKey),chas.Length, CLsaveData.GetInstance ().GetDroppedOffPassengerInGround (groundUnlockId));
        // Example: 5 passengers give albumMaxX 1004. The target resets to the first slot, so the
        // camera glides back there.
        albumMaxX = albumMinX + (chas.Length-1);
        albumCameraTargetX = albumMinX;
    }

    private void InitCharacterItem(int[] chas)
    {
        // Each tab is built only once. Later opens reuse its children, whose index matches the
        // position in chas.
        if(curTabParent.transform.childCount <= 0)
        {
            int characterId = 0;
            int offset = 0;
            for (int i = 0; i < chas.Length; i++)
            {
                characterId = chas[i];
                GameObject characterPrefab = characterTypes.GetCharacterPrefab(characterId);
                // Models sit at local x 0, 1, 2 and so on in slot order, turned -45° about y.
                Vector3 pos = new Vector3(offset, -0.5f, 0f);
                Vector3 euler = new Vector3(0, -45f, 0);
                int layer = LayerMask.NameToLayer("3D UI");
                GameObject go = Instantiate(characterPrefab, pos, Quaternion.Euler(euler));
                go.transform.SetParent(curTabParent.transform, false);
                go.layer = layer;
                // Only the model and its direct children go on the "3D UI" layer, not deeper
                // descendants.
                for (int j = 0; j < go.transform.childCount; j++)
                {
                    go.transform.GetChild(j).gameObject.layer = layer;
                }
                offset++;
                // A character appearing in several maps keeps the first instance's material; the
                // instance looked up by ID is the open tab's, set as the tab opens.
                if (!albumCharacter.ContainsKey(characterId))
                {
                    albumCharacter.Add(characterId, go);
                    characterMaterial.Add(characterId, go.GetComponent<MeshRenderer>().material);
                }
            }
        }
    }

    public void Show()
    {
        albumUI.SetActive(true);
        albumCamera.SetActive(true);
        albumContents.SetActive(true);

        // Resets the camera to the first slot, at rest. Setting lastAlbumPosX one unit behind
        // makes the first _Update see a slot change and refresh the name and button.
        playerIsMovingAlbum = false;
        Vector3 pos;
        pos = albumCamera.transform.position;
        pos.x = albumMinX;
        albumCamera.transform.position = pos;
        albumCameraTargetX = albumMinX;
        albumCameraVelocityX = 0f;
        lastAlbumPosX = albumCamera.transform.position.x - 1f;
        // Remembers the selection on entry, so closing can tell whether it changed.
        _lastSelectCharacterId = CLsaveData.GetInstance().trySelectCharaterId;
    }

    // 操作选中乘客的按钮状态
    public bool ActiveSelectButton(int characterID)
    {
        // Returns false when there is no character. A purchasable character not yet dropped off
        // hides the button and returns true. Otherwise the button shows only for characters in a
        // pair. Its label reads "change" when either member is the current selection and otherwise
        // names the partner. It is clickable only when both members have been dropped off and the
        // pair is not already selected. The return value says whether both are dropped off.
        if (characterID < 0) return false;
        // Listeners are cleared because this runs on every slot change; without this they would
        // pile up.
        selectButton.onClick.RemoveAllListeners();

        int isUnlock = CLsaveData.GetInstance().GetPassengerTimesDroppedOff(characterID);
        iapInfo = purchaseMgr.GetIapInfoByItem(characterTypes.GetCharacterTypeByItemId(characterID),IapStyle.Character);
        if(iapInfo != null)
        {
            if (isUnlock <= 0)
            {
                selectButton.gameObject.SetActive(false);
                return true;
            }
        }

        CharacterTypes.CharacterPair pair = null;
        characterTypes.GetCharcterIdToCharacterPair(characterID, out pair);
        selectButton.gameObject.SetActive(pair != null);
        if (pair == null) return false;

        int otherSelectCharacterId = characterID == pair.index1 ? pair.index2 : pair.index1;
        bool hasUnlock = false;
        bool hasSelected = false;
        if (CLsaveData.GetInstance().trySelectCharaterId == characterID || CLsaveData.GetInstance().trySelectCharaterId == otherSelectCharacterId)
        {
            selectLab.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Characters.change");
            hasSelected = true;
        }
        else {
            selectLab.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Characters.twomanshow"), characterTypes.GetCharacterName(otherSelectCharacterId));
        }

        if (isUnlock > 0 && CLsaveData.GetInstance().GetPassengerTimesDroppedOff(otherSelectCharacterId) > 0)
        {
            hasUnlock = true;
        }
        selectButton.interactable = hasUnlock && !hasSelected;

        selectButton.onClick.AddListener(() =>
        {
            SetSelectCharacter();
            selectLab.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Characters.change");
            selectButton.interactable = false;
        });
        return hasUnlock;
    }

    public void Hide()
    {
        albumUI.SetActive(false);
        albumCamera.SetActive(false);
        albumContents.SetActive(false);
    }

    public void _Update()
    {
        Vector3 pos;
        pos = albumCamera.transform.position;
        if (!playerIsMovingAlbum)
        {
            // SmoothDamp with 0.2 s smoothing eases toward the snapped target while no drag is
            // active; during a drag the touch handlers move the camera directly.
            pos.x = Mathf.SmoothDamp(pos.x, albumCameraTargetX, ref albumCameraVelocityX, 0.2f);
            albumCamera.transform.position = pos;
        }

        // Names show only within 0.2 of a whole slot. Example: x 1002.1 maps to index 2, the third
        // passenger, while x 1002.4 hides the name.
        bool canSeeName = Mathf.Abs(pos.x - Mathf.Round(pos.x)) < 0.2f;
        if (canSeeName)
        {
            int numCharactersToDisplay = (chas.Length);
            int characterIndex = Mathf.RoundToInt(pos.x - albumMinX);
            int characterID = characterIndex >= 0 && characterIndex < numCharactersToDisplay ? displayOrder[characterIndex] : -1;

            int lastCharacterIndex = Mathf.RoundToInt(lastAlbumPosX - albumMinX);
            int lastCharacterID = lastCharacterIndex >= 0 && lastCharacterIndex < numCharactersToDisplay ? displayOrder[lastCharacterIndex] : -1;
            bool hasArrivedaAtPosition = Mathf.Abs(lastAlbumPosX - Mathf.Round(lastAlbumPosX)) < 0.2f;
            _curSelectCharacterId = characterID;

            // Refreshes unless the previous frame was already settled on the same character with
            // no forced refresh pending, so the button, sound and text update once per arrival.
            if (!(hasArrivedaAtPosition && lastCharacterID == characterID && !forceRefresh))
            {
                ActiveSelectButton(characterID);
                forceRefresh = false;
                // The sound needs a valid previous slot, so it stays silent on the first refresh
                // after Show.
                if (lastCharacterID >= 0)
                {
                    Game.GetInstance().uiAudioSource.PlayOneShot(nameAppearSound);
                }
                if (characterID >= 0)
                {
                    int timesPickedUp = CLsaveData.GetInstance().GetPassengerTimesPickedUp(characterID);
                    int timesDroppedOff = CLsaveData.GetInstance().GetPassengerTimesDroppedOff(characterID);
                    bool showNewText = false;
                    // The new tag appears once: the character is marked as seen in save data as
                    // soon as the tag is shown.
                    if (timesDroppedOff > 0 && !CLsaveData.GetInstance().HaveSeenCharacterInAlbum(characterID))
                    {
                        showNewText = true;
                    }
				albumCharacterNewText.gameObject.SetActive(showNewText);
                    albumCharacterNameText.text = characterTypes.GetCharacterName(characterID);
                    rareObject.SetActive(characterTypes.characterTypes[characterID].quality == 1);
                    if (showNewText)
                    {
                        CLsaveData.GetInstance().SetSeenCharacterInAlbum(characterID);
                    }
                }
            }
        }
        else
        {
            albumCharacterNameText.text = string.Empty;
            albumCharacterNewText.gameObject.SetActive(false);
        }
        // Read back after any move, so the next frame compares against where the camera ended up.
        lastAlbumPosX = albumCamera.transform.position.x;
    }

    public void HandleTouchBegan(Vector2 touchPos)
    {
        lastAlbumTouchPos = touchPos;
        lastAlbumTouchTime = Time.realtimeSinceStartup;
        // Touches that start on a UI element do not drag the album, which leaves them to buttons.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            playerIsMovingAlbum = true;
        }
        else
        {
            playerIsMovingAlbum = false;
        }
    }

    public void HandleTouchMoved(Vector2 touchPos)
    {
        if (playerIsMovingAlbum)
        {
            Vector2 delta = touchPos - lastAlbumTouchPos;
            float deltaTime = Time.realtimeSinceStartup - lastAlbumTouchTime;
            lastAlbumTouchPos = touchPos;
            lastAlbumTouchTime = Time.realtimeSinceStartup;

            Camera cam = albumCamera.GetComponent<Camera>();
            // Width of the orthographic view in world units. Multiplying it by the drag's fraction
            // of the screen width makes the models follow the finger.
            float camWidth = cam.orthographicSize * 2 * cam.aspect;

            float changeInCamX = camWidth * (delta.x / Screen.width);
            if (Mathf.Abs(changeInCamX) > 0)
            {
                // Velocity runs opposite to the finger's movement, in world units per real second,
                // and feeds the fling in HandleTouchEnded.
                albumCameraVelocityX = -changeInCamX / deltaTime;
            }
            else
            {
                albumCameraVelocityX = 0f;
            }
            Vector3 pos = albumCamera.transform.position;
            // Clamped so that dragging cannot go past the first or last slot.
            pos.x = Mathf.Clamp(pos.x - changeInCamX, albumMinX, albumMaxX);
            albumCamera.transform.position = pos;
        }
    }

    public void HandleTouchEnded(Vector2 touchPos)
    {
        if (playerIsMovingAlbum)
        {
            playerIsMovingAlbum = false;
            Vector3 pos;
            pos = albumCamera.transform.position;
            // Projects a quarter second of fling and snaps to the nearest slot. Example: x 1001.4
            // with velocity 3 gives 1002.15, so the target is 1002.
            albumCameraTargetX = Mathf.Clamp(Mathf.Round(pos.x + albumCameraVelocityX * 0.25f), albumMinX, albumMaxX);
            if (pos.x == albumCameraTargetX)
            {
                // Already on target, so the leftover drag velocity is cleared before SmoothDamp
                // uses it.
                albumCameraVelocityX = 0;
            }
        }
        else {
            Debug.Log("Ignoring (1)");
        }
    }

    public void HandleTouchCanceled(Vector2 touchPos)
    {
        HandleTouchEnded(touchPos);
    }

    public void HandleBackButton()
    {
        // Back presses are ignored until the current state is over 0.5 s old.
        if (Game.GetInstance().gameStateAge > 0.5f)
        {
            OnAlbumCloseButtonPressed();
        }
    }

    public void SetCloseGameState(Game.e_gameState _closeGameState)
    {
        closeGameState = _closeGameState;
    }

    public void OnAlbumCloseButtonPressed()
    {
        Game.GetInstance().PlayDefaultButtonSound();
        // Saving first keeps seen flags and any selection change before the state switch.
        CLsaveData.GetInstance().Save();
        // A changed selection while returning to the start screen goes to Loading instead.
        if (_lastSelectCharacterId != CLsaveData.GetInstance().trySelectCharaterId
            && closeGameState == Game.e_gameState.StartScreen)
        {
            closeGameState = Game.e_gameState.Loading;
        }
        Game.GetInstance().SetGameState(closeGameState);
    }

    public void SetSelectCharacter()
    {
        // Stores the character under the camera, as last set by _Update.
        CLsaveData.GetInstance().trySelectCharaterId = _curSelectCharacterId;
    }
}
