/*
 * A group of waiting passengers placed at spawn locations. Initialise either disables the group or
 * spawns a random character at each location, and shows a "new" bubble if any spawned character
 * has never been dropped off. Initialise must run before Update, which otherwise logs an error.
 * Each Update follows the train's front z and shows an unhappy bubble when the front first passes
 * 4 units beyond the group with no bubble showing. Trigger entries go to separate Game handlers
 * for the lookahead layer and for other colliders. GetFirstCharacter hands characters over front
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class CharacterGroup : MonoBehaviour {

	public enum e_characterGroupTag {
		T0_MedievalDrawbridge2, 
		T1_BeachBoardwalk4, 
		T2_XXXX, 
		T3_XXXX, 
		T4_XXXX, 
		T5_XXXX, 
		T6_XXXX, 
		T7_XXXX, 
		T8_XXXX, 
		T9_XXXX, 
	};

	[Header("Config")]
	public bool shouldAlwaysSpawn = false;

	/// <summary>
	/// HasTag checks against this list; an empty array matches no tag.
	/// </summary>
	public e_characterGroupTag[] tags;

	[Header("Locators")]
	public Transform[] characterSpawnLocations;
	public Transform bubbleLocation;

	bool initialised;

	public List<CharacterListEntry> characters;

	/// <summary>
	/// The furthest train front z seen so far, starting at 0. It is used to detect the frame the
	/// train passes.
	/// </summary>
	private float maxTrainZ;

	void Start () {
	}

	public void Initialise(bool _enabled){
		Collider collider = GetComponent<Collider>();

		// A disabled group turns off both its collider and this component, so it gets no triggers
		// and no Update.
		if(!_enabled){
			collider.enabled = false;
			this.enabled = false;
			return;
		}

		CharacterTypes characterTypes = GameManager.GetInstance().characterTypes;

		characters = new List<CharacterListEntry>(characterSpawnLocations.Length);

		bool hasNotBeenDroppedOff = false;

		foreach(Transform characterLocation in characterSpawnLocations){
			CharacterListEntry entry = new CharacterListEntry();
			// The chosen type's id comes back through the out parameter into the entry.
			GameObject characterPrefab = characterTypes.ChooseRandomCharacterPrefab(this, out entry.characterID);

			Vector3 characterPosition = characterLocation.position;
			Vector3 characterEuler = characterLocation.eulerAngles;
			characterEuler.y -= 90f;

			entry.gameObject = Instantiate(characterPrefab, characterPosition, Quaternion.Euler(characterEuler));
			entry.gameObject.transform.parent = transform;

			characters.Add(entry);

			// Once one never-dropped-off character is found, the short-circuit skips further save
			// lookups.
			if(!hasNotBeenDroppedOff && CLsaveData.GetInstance().GetPassengerTimesDroppedOff(entry.characterID) <= 0){
				hasNotBeenDroppedOff = true;
			}
		}

		if(hasNotBeenDroppedOff){
			AddBubble(Game.GetInstance().prefab_bubble_new);
		}

		initialised = true;
	}

	void Update(){
		if(!initialised){
			Debug.LogError("Called Update() for uninitialised CharacterGroup (possibly not in a Ground character list?) - " + CLutil.GetHierarchyPath(gameObject));
			return;
		}

		float frontTrainZ = Game.GetInstance().train.GetFrontZ();
		float charZ = transform.position.z + 4;

		// Fires only on the frame the front first crosses charZ. For example, a group at z 10
		// gives charZ 14; a previous max of 13.8 and a front at 14.2 add the bubble.
		if(maxTrainZ < charZ && frontTrainZ >= charZ && HasBubble() == false){
			AddBubble(Game.GetInstance().prefab_bubble_unhappy);
		}

		// Updated after the check, so the crossing test compares against the previous frames.
		maxTrainZ = Mathf.Max(maxTrainZ, frontTrainZ);
	}

	public bool HasTag(e_characterGroupTag _tag){
		foreach(e_characterGroupTag tag in tags){
			if(tag == _tag){
				return true;
			}
		}

		return false;
	}

	void OnTriggerEnter (Collider other) {
		if(other.gameObject.layer == LayerMask.NameToLayer("TrainLookahead")){
			Game.GetInstance().OnCharacterGroupLookaheadCollision(this);
		}
    	else{
			Game.GetInstance().OnCharacterGroupCollision(this);
		}
	}

	public int GetNumCharacters(){
		return characters.Count;
	}

	public bool HasBubble(){
		if(bubbleLocation != null){
			// Any child under the bubble location counts as a bubble.
			return bubbleLocation.childCount > 0;
		}

		return false;
	}

	public void AddBubble(GameObject prefab){
		// Clears the old bubble first, so at most one new bubble is added per call.
		RemoveBubble();

		if(bubbleLocation != null){
			GameObject newBubble = GameObject.Instantiate<GameObject>(prefab);
			newBubble.transform.SetParent(bubbleLocation, false);
		}
	}

	public void RemoveBubble(){
		if(bubbleLocation != null){
			// Walks backward over the children. Destroy takes effect at the end of the frame, so
			// removed bubbles still count as children until then.
			for(int i = bubbleLocation.childCount-1; i >= 0; i--){
    	        Destroy(bubbleLocation.GetChild(i).gameObject);
			}
       	}
	}

	public GameObject GetFirstCharacter(out int characterID){
		// An empty group returns null with id -1.
		if(characters.Count <= 0){
			characterID = -1;
			return null;
		}

		CharacterListEntry entry = characters[0];
		// The character leaves the list but stays parented here. The caller takes over the
		// returned object.
		characters.RemoveAt(0);
		characterID = entry.characterID;
		return entry.gameObject;
	}

  /// <summary>
  /// Same gizmo scheme as the dropoff station: blue boxes mark the spawn locations.
  /// </summary>
  private void OnDrawGizmos() {
	SphereCollider collider = GetComponent<SphereCollider>();
	
	Gizmos.color = Color.blue;
	Vector3 center = new Vector3(0f, 0.5f, 0f);
	Vector3 size = new Vector3(0.3f, 1f, 0.45f);
	
	foreach(Transform characterLocation in characterSpawnLocations){
		Gizmos.matrix = characterLocation.localToWorldMatrix;
  		Gizmos.DrawWireCube (center, size);
  	}

  	if(!collider.isTrigger){
  		Gizmos.matrix = transform.localToWorldMatrix;
  		Gizmos.color = Color.red;
 		Gizmos.DrawWireSphere(collider.center, collider.radius);
 	}
  }

  void OnDrawGizmosSelected(){
  	SphereCollider collider = GetComponent<SphereCollider>();

  	if(collider.isTrigger){
  		Gizmos.matrix = transform.localToWorldMatrix;
  		Gizmos.color = Color.green;
 		Gizmos.DrawWireSphere(collider.center, collider.radius);
 	}
  }
}
