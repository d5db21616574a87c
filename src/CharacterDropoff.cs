/*
 * A station where the train drops off passengers. On Start it reports its z to Game. It shows an
 * arrow while the game has passengers and nothing has been dropped here yet. On a collision from
 * anything outside the lookahead layer, it asks Game to handle the drop-off and counts a station
 * visit for missions. DropoffCharacter fills the dropoff locations in order, one character per
 * location, until every location is taken.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class CharacterDropoff : MonoBehaviour {
	
	List<GameObject> characters;
	
	public Transform[] characterDropoffLocations;
	public GameObject arrow;
	public Transform bubbleLocation;

	private bool havePassengers;
	private bool haveDroppedOff;

	void Start () {
		float z = transform.position.z;
		Game.GetInstance().DidSpawnDropoffStationAtZ(z);

		// Capacity matches the location count, since each location holds at most one character.
		characters = new List<GameObject>(characterDropoffLocations.Length);
	}

	void Update () {
		// Polled every frame, so the arrow follows the game's passenger state.
		havePassengers = Game.GetInstance().HavePassengers();

		if(havePassengers && !haveDroppedOff){
			arrow.SetActive(true);
		}
		else{
			arrow.SetActive(false);
		}
	}

	void OnTriggerEnter (Collider other) {
		// Lookahead colliders are ignored. Every other entry counts toward the station mission,
		// even when nothing is dropped off.
		if(other.gameObject.layer != LayerMask.NameToLayer("TrainLookahead")){
			if(havePassengers && !haveDroppedOff){
				Game.GetInstance().OnCharacterDropoffCollision(this);
			}
			
			MissionsManager.Instance.MissionGather(MissionsData.MissionsType.StationNum,1);
		}
	}

	public int GetNumCharacterSpacesAvailable(){
		return characterDropoffLocations.Length - characters.Count;
	}

	public GameObject DropoffCharacter(int characterID){
		// Returns null once every location is full, so callers must handle a null character.
		if(GetNumCharacterSpacesAvailable() <= 0){
			return null;
		}

		arrow.SetActive(false);
		// After the first drop-off the arrow stays off, and later entries no longer start a
		// drop-off.
		haveDroppedOff = true;

		CharacterTypes characterTypes = GameManager.GetInstance().characterTypes;

		// The character count is the index of the next free location.
		Transform location = characterDropoffLocations[characters.Count];
		GameObject characterPrefab = characterTypes.GetCharacterPrefab(characterID);

		Vector3 characterPosition = location.position;
		Vector3 characterEuler = location.eulerAngles;
		// Turns the character 90 degrees from the locator's yaw.
		characterEuler.y -= 90f;

		GameObject newCharacter = Instantiate(characterPrefab, characterPosition, Quaternion.Euler(characterEuler));

		newCharacter.transform.parent = transform;

		characters.Add(newCharacter);

		return newCharacter;
	}

  /// <summary>
  /// Draws a blue box at each dropoff location. The sphere is drawn red here only when the collider
  /// is not a trigger; a trigger sphere is drawn green only while selected.
  /// </summary>
  private void OnDrawGizmos() {
	SphereCollider collider = GetComponent<SphereCollider>();
	
	Gizmos.color = Color.blue;
	Vector3 center = new Vector3(0f, 0.5f, 0f);
	Vector3 size = new Vector3(0.3f, 1f, 0.45f);
	
	foreach(Transform characterLocation in characterDropoffLocations){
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
