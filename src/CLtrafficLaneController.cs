/*
 * Runs one lane of traffic along x, from a start locator toward an exit locator; the direction
 * depends on which side the exit lies on. Each Update steers every vehicle toward a point past the
 * exit. A vehicle is held at the stop line while the lane is closed, and always kept behind the
 * vehicle ahead. While a vehicle is just past the stop line, the crossing on the parent Ground is
 * made unwalkable. The lead vehicle is removed once it is past the exit, and a new one spawns
 * after a random gap. A trigger entry closes a lane that has a crossing, and a lane closes when
 * its linked lane has closed. Once closed, this component never reopens it.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CLtrafficLaneController : MonoBehaviour {

	[Header("Lane Locators")]
	public Transform laneStartLocator;
	public Transform laneStopLocator;
	public Transform crossingLocator;
	public Transform laneExitLocator;
	[Header("Linked Lane")]
	public CLtrafficLaneController linkedLane;
	[Header("Vehicle Prefabs")]
	public GameObject[] vehiclePrefabs;
	[Header("Audio")]
	public AudioClip ambientClip;
	public AudioClip[] randomClips;

	[Header("Constants")]
	public float minDistanceBetweenVehicles = 0.5f;
	public float maxDistanceBetweenVehicles = 10f;
	public float maxVehicleSpeed = 4f;

	/// <summary>
	/// A value type: Update copies each entry out, edits it and writes it back into the list.
	/// </summary>
	struct vehicle
	{
		public GameObject gameObject;
		public CLvehicleProperties vehicleProperties;
		public float targetX;
		public float currentSpeed;
		public float maxSpeed;
	}

	/// <summary>
	/// Ordered front to back. Index 0 is the lead vehicle nearest the exit, and new vehicles are
	/// appended at the start locator.
	/// </summary>
	List<vehicle> vehicles;
	/// <summary>
	/// The random gap the newest vehicle must open, beyond its own length, before the next one
	/// spawns.
	/// </summary>
	float distanceToNextVehicle;
	bool leftToRight;
	bool laneOpen;
	int lastRandomSoundNum;
	float timeSinceLastRandomSound;

	public bool IsLaneOpen(){
		return laneOpen;
	}

	// Use this for initialization
	void Start () {

		vehicles = new List<vehicle>(10);

		distanceToNextVehicle = 0f;
		leftToRight = laneExitLocator.position.x > laneStartLocator.position.x;
		laneOpen = true;
		lastRandomSoundNum = -1;
		timeSinceLastRandomSound = 0f;

		if(ambientClip != null){
			AudioSource audioSource = GetComponent<AudioSource>();
			audioSource.clip = ambientClip;
			audioSource.loop = true;
			audioSource.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
		bool blocked = false;
		timeSinceLastRandomSound += GameManager.GetInstance().GetGameDeltaTime();

		for(int i = 0; i < vehicles.Count; i++){
			vehicle vehicle = vehicles[i];

			Vector3 pos = vehicle.gameObject.transform.position;

			if(leftToRight){
				// Aims one vehicle length past the exit, so SmoothDamp carries the vehicle across
				// the exit instead of easing to a stop on it.
				vehicle.targetX = laneExitLocator.position.x + vehicle.vehicleProperties.length;

				//if lane is closed, stop at stop position
				if(!laneOpen && laneStopLocator != null){
					// Only vehicles not yet past the stop line are held. Vehicles already beyond
					// it keep going.
					if(pos.x <= laneStopLocator.position.x){
						vehicle.targetX = laneStopLocator.position.x;
					}
				}

				//stay behind the vehicle in front
				if(i > 0){
					// Keeps the target behind the vehicle ahead. For example, a leader at x 10
					// with length 2 and a gap of 0.5 caps the target at 7.5.
					vehicle.targetX = Mathf.Min(vehicles[i-1].gameObject.transform.position.x - vehicles[i-1].vehicleProperties.length - minDistanceBetweenVehicles, vehicle.targetX);
				}
			}
			else{
				vehicle.targetX = laneExitLocator.position.x - vehicle.vehicleProperties.length;

				//if lane is closed, stop at stop position
				if(!laneOpen && laneStopLocator != null){
					if(pos.x >= laneStopLocator.position.x){
						vehicle.targetX = laneStopLocator.position.x;
					}
				}

				//stay behind the vehicle in front
				if(i > 0){
					vehicle.targetX = Mathf.Max(vehicles[i-1].gameObject.transform.position.x + vehicles[i-1].vehicleProperties.length + minDistanceBetweenVehicles, vehicle.targetX);
				}
			}

			// Eases toward the target with a 0.5 second smooth time, capped at maxSpeed. Velocity
			// persists in currentSpeed between frames.
			pos.x = Mathf.SmoothDamp(pos.x, vehicle.targetX, ref vehicle.currentSpeed, 0.5f, vehicle.maxSpeed);

			vehicle.gameObject.transform.position = pos;

			// The write-back is required: without it the position target and speed changes are
			// lost, because vehicle is a copy.
			vehicles[i] = vehicle;

			if(laneStopLocator != null){
				// The crossing counts as blocked while any vehicle is within 4 units past the stop
				// line in the direction of travel.
				if(leftToRight && pos.x > laneStopLocator.position.x && pos.x < laneStopLocator.position.x + 4f 
				|| !leftToRight && pos.x < laneStopLocator.position.x && pos.x > laneStopLocator.position.x - 4f){
					blocked = true;
				}
			}
		}

		if(crossingLocator != null){
			if(blocked){
				// This is recomputed every frame, so the crossing becomes walkable again as soon
				// as that band is empty.
				GetComponentInParent<Ground>().MakeGroundUnwalkableAt(crossingLocator.position.x, crossingLocator.position.z);
			}
			else{
				GetComponentInParent<Ground>().MakeGroundWalkableAt(crossingLocator.position.x, crossingLocator.position.z);
			}
		}

		//remove the first car if it's past the exit
		if(vehicles.Count > 0){
			// Only the lead vehicle is checked, so at most one vehicle is removed per frame.
			if(leftToRight && vehicles[0].gameObject.transform.position.x > laneExitLocator.position.x ||
			   !leftToRight && vehicles[0].gameObject.transform.position.x < laneExitLocator.position.x){
				 vehicle vehicle = vehicles[0];
				 Destroy(vehicle.gameObject);
				 vehicles.RemoveAt(0);
			}
		}

		//spawn new car?
		if(vehicles.Count == 0 ||
		   (vehicles[vehicles.Count-1].gameObject.transform.position - laneStartLocator.position).magnitude 
		   > vehicles[vehicles.Count-1].vehicleProperties.length + distanceToNextVehicle)
		{
			// This runs when the lane is empty, or when the last vehicle is farther from the start
			// than its length plus the gap. For example, length 2 and gap 3 need more than 5
			// units.
			vehicle newVehicle = new vehicle();
			// Random.Range with ints excludes the upper bound, so any prefab can be picked.
			// vehiclePrefabs must not be empty.
			newVehicle.gameObject = Instantiate(vehiclePrefabs[Random.Range(0, vehiclePrefabs.Length)], laneStartLocator.position, laneStartLocator.rotation);
			newVehicle.gameObject.transform.SetParent(gameObject.transform, true);
			newVehicle.vehicleProperties = newVehicle.gameObject.GetComponent<CLvehicleProperties>();

			if(leftToRight){
				newVehicle.targetX = laneExitLocator.position.x + newVehicle.vehicleProperties.length;
			}
			else{
				newVehicle.targetX = laneExitLocator.position.x - newVehicle.vehicleProperties.length;
			}

			newVehicle.currentSpeed = 0f;
			newVehicle.maxSpeed = maxVehicleSpeed;
			vehicles.Add(newVehicle);

			// A new gap is rolled for each spawn, between the min and max distances.
			distanceToNextVehicle = Random.Range(minDistanceBetweenVehicles, maxDistanceBetweenVehicles);
		}

		if(laneOpen){
			if(linkedLane != null){
				// Closing spreads one way, from the linked lane to this one.
				if(!linkedLane.IsLaneOpen()){
					laneOpen = false;
				}
			}
		}

		// The threshold is rerolled every frame between 1 and 5 seconds, so the interval between
		// random sounds varies.
		if(timeSinceLastRandomSound > Random.Range(1f, 5f) && randomClips.Length > 0){
			int soundNum;

			// Rerolls to avoid repeating the last clip. A single clip may repeat, so the loop
			// ends.
			do {
				soundNum = Random.Range(0, randomClips.Length); 
			} while(soundNum == lastRandomSoundNum && randomClips.Length > 1);

			GetComponent<AudioSource>().PlayOneShot(randomClips[soundNum]);
			lastRandomSoundNum = soundNum;

			timeSinceLastRandomSound = 0f;
		}
	}

	/// <summary>
	/// Any collider entering the trigger closes the lane, but only on lanes that have a crossing.
	/// </summary>
	void OnTriggerEnter(Collider other){
		if(crossingLocator != null){
			laneOpen = false;
		}
	}
}
