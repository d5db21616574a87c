/*
 * Drives a player train along a TrackList. It builds engine, coal car and passenger carriage
 * objects from the owned train's type, moves them each frame through a state machine that starts,
 * stops for pickups and drop-offs, reverses and crashes, and keeps an invisible lookahead copy
 * running ahead to report collisions. Game calls Reset(float) to build the run's train, its
 * lookahead and an empty passenger queue, then calls _Update every frame. _Update picks a signed
 * speed factor from the state and its age, sets the looping engine sound, moves the carriages, and
 * updates the bubble and steam. During pickup and drop-off stops it hands each tick to
 * Game.OnTrainDoPickup or OnTrainDoDropoff until they report finished. Reset(Transform, float)
 * separately builds a scaled display train under a given parent, which stationSteamUpdate
 * decorates, and SetCurrentTrain must come before either Reset because all layout reads
 * currentTrain.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Train : MonoBehaviour {
	
	#region train states
	/// <summary>
	/// The pickup, drop-off and reverse states come in approach, stop and restart groups, and
	/// _Update moves each timed state on once trainStateAge passes its duration. Normal and
	/// Reversing have no timed exit and leave only through SetTrainState calls, including the crash
	/// check at the end of _Update.
	/// </summary>
	public enum e_trainState { Starting, Normal, StoppingForPickup, StoppedForPickup, StartingAfterPickup, StoppingForDropoff, StoppedForDropoff, StartingAfterDropoff,
								Crashed, StartingToReverse, Reversing, StoppingReversing, StoppedAfterReversing };
	
	public e_trainState trainState { get; private set; }
	/// <summary>
	/// Seconds spent in the current state, starting at SetTrainState's forceAge and growing by
	/// deltaTime in _Update.
	/// </summary>
	public float trainStateAge { get; private set; }

	/// <summary>
	/// The stored save-data train supplies prefabs, car counts and steam settings to both Reset
	/// overloads, GetTrainLength and the steam code, so it must be set before any of them run.
	/// </summary>
	public void SetCurrentTrain(CLsaveData.OwnedTrain train) {
		currentTrain = train;
	}

	public float GetTrainLength() {
		int numCoalCars = currentTrain.trainType.startCoalCars;
		int numCarriages = currentTrain.trainType.startCarriages + currentTrain.extraCarriages;
		// The engine and every car each take carriageLength, with one gap behind each car. For
		// example, 1 coal car and 3 carriages at the default sizes give 5*0.7 + 4*0.1 = 3.9.
		return (1 + numCoalCars + numCarriages) * carriageLength + (numCoalCars + numCarriages) * carriageGap;
	}

    public Transform GetFirstCarriageTransform()
    {
        int numCoalCars = currentTrain.trainType.startCoalCars;
        // This skips the engine at index 0 and the numCoalCars cars after it, giving the first
        // passenger carriage. It reads the run's trainCarriages, where passengers board and leave,
        // so the run's train must already have been built.
        return trainCarriages[numCoalCars+1].gameObject.transform;
    }
    #endregion

    #region train setup
    /// <summary>
    /// The steam prefab is spawned per moving frame by steamUpdate, the station steam prefab is
    /// used by stationSteamUpdate, and SetBubbleType picks one bubble prefab per type.
    /// </summary>
    [Header("Prefabs")]
	public GameObject prefab_steam;
	public GameObject prefab_stationSteam;
	public GameObject prefab_bubble_aboutToCrash;
	public GameObject prefab_bubble_avertedCrash;
	public GameObject prefab_bubble_Crashed;
	public GameObject prefab_bubble_Full;
	public GameObject prefab_bubble_Fuel;
	public GameObject prefab_bubble_Repair;
	
	[Header("Prefabs")]
	public AudioClip soundStart;
	public AudioClip soundStopForPickup;
	public AudioClip soundAllAboard;
	public AudioClip soundStartAfterPickup;
	public AudioClip soundStopForDropoff;
	public AudioClip soundStartAfterDropoff;
	public AudioClip military_boat_horn;
	public AudioClip steam_train_loop_fast;
	public AudioClip unlock_something;
	
	#region train size
	[Header("Train Size")]
	[Range(0.5f, 2.5f)]
	public float carriageLength = 0.7f;
	
	[Range(0.0f, 0.5f)]
	public float carriageGap = 0.1f;
	#endregion

	#region TrainCarriage
	/// <summary>
	/// A single car on the track, held as three TrackPos points (front, mid and back) plus the
	/// spawned GameObject whose pose setOrientation derives from them.
	/// </summary>
	private class TrainCarriage {
		
		/// <summary>
		/// Builds a car for the run's train or its lookahead. All three points restart at the track
		/// start and the front advances _distance with no allowance past the end. Mid and back are
		/// then placed half and one full length behind the distance the front actually reached, so
		/// a clamped front still yields a car of correct length.
		/// </summary>
		public TrainCarriage(TrackList _trackList, float _distance, float _carriageLength, GameObject prefab) {
			trackList = _trackList;
			carriageLength = _carriageLength;

			frontPos.Reset();
			midPos.Reset();
			backPos.Reset();
			gameObject = null;
			
			float distanceMoved = trackList.MoveTrackPosForward(ref frontPos, _distance, 0);
			trackList.MoveTrackPosForward(ref midPos, distanceMoved - carriageLength/2, 0);
			trackList.MoveTrackPosForward(ref backPos, distanceMoved - carriageLength, 0);
			
			gameObject = Instantiate(prefab, frontPos.currentPos, Quaternion.identity);
			gameObject.transform.parent = Game.GetInstance().dynamicObjectParent;
			setOrientation();
		}

		/// <summary>
		/// Builds a display car for the station train on the Station layer. Callers write arr[c++]
		/// = new TrainCarriage(..., c), so the index argument is read after the increment. The
		/// engine therefore gets 1, coal cars and carriages get 2 and up, and only the engine moves
		/// the parent.
		/// </summary>
		public TrainCarriage(Transform parent, TrackList _trackList, float _distance, float _carriageLength, GameObject prefab, int index) {
			trackList = _trackList;
			carriageLength = _carriageLength;
			
			frontPos.Reset();
			midPos.Reset();
			backPos.Reset();
			gameObject = null;
			
			float distanceMoved = trackList.MoveTrackPosForward(ref frontPos, _distance, 0);
			trackList.MoveTrackPosForward(ref midPos, distanceMoved - carriageLength/2, 0);
			trackList.MoveTrackPosForward(ref backPos, distanceMoved - carriageLength, 0);
			
			gameObject = Instantiate(prefab, frontPos.currentPos, Quaternion.identity);
			gameObject.layer = LayerMask.NameToLayer("Station");
			if (index == 1) {
				// The parent is moved to the engine's front before any car is attached, which
				// makes that point the pivot for the rotate and scale that createTrain applies
				// afterwards.
				parent.position = frontPos.currentPos;
			}
			gameObject.transform.parent = parent;
			setOrientation();
		}
		
		/// <summary>
		/// Wraps any point that is past the track end first, then moves the front and hands the
		/// front's actual distance to mid and mid's to back. A limit hit by the front thus limits
		/// the whole car, and the method returns mid's distance.
		/// </summary>
		public float MoveForward(float moveDist, float maxDistPastEnd) {
			trackList.RepositionTrackPosIfPastTrackEnd(ref frontPos);
			trackList.RepositionTrackPosIfPastTrackEnd(ref midPos);
			trackList.RepositionTrackPosIfPastTrackEnd(ref backPos);
			
			float distanceMoved = trackList.MoveTrackPosForward(ref frontPos, moveDist, maxDistPastEnd);
			distanceMoved = trackList.MoveTrackPosForward(ref midPos, distanceMoved, maxDistPastEnd);
			trackList.MoveTrackPosForward(ref backPos, distanceMoved, maxDistPastEnd);
			setOrientation();
			return distanceMoved;
		}

		/// <summary>
		/// Moves the back first, then mid, then front, each by what the previous point managed, and
		/// returns the front's distance. A clamp at the track start therefore holds the car
		/// together.
		/// </summary>
		public float MoveBackward(float moveDist) {
			float distanceMoved = trackList.MoveTrackPosBackward(ref backPos, moveDist);
			distanceMoved = trackList.MoveTrackPosBackward(ref midPos, distanceMoved);
			distanceMoved = trackList.MoveTrackPosBackward(ref frontPos, distanceMoved);
			setOrientation();
			return distanceMoved;
		}

        /// <summary>
        /// Yaw comes from Atan2(x, z) of the back-to-front vector, so 0° faces +z; for example dir
        /// (1,0,0) gives 90°. The position is mid plus half that vector, which lands on the front
        /// point on straight track, and pitch and roll are kept.
        /// </summary>
        private void setOrientation() {
			Vector3 newEulerAngles = gameObject.transform.eulerAngles;
			Vector3 dir = frontPos.currentPos - backPos.currentPos;
			float angle = Mathf.Rad2Deg * Mathf.Atan2(dir.x, dir.z);
			gameObject.transform.position = midPos.currentPos + dir/2;
			gameObject.transform.eulerAngles = new Vector3(gameObject.transform.eulerAngles.x, angle, gameObject.transform.eulerAngles.z);
		}
		
		public float carriageLength { get; private set; }
		public GameObject gameObject { get; private set; }

		TrackList trackList;
		public TrackList.TrackPos frontPos;
		public TrackList.TrackPos midPos;
		public TrackList.TrackPos backPos;
	}
	#endregion

	#region train start/stop timing
	/// <summary>
	/// These are durations in seconds that _Update compares against trainStateAge for each speed
	/// ramp or wait.
	/// </summary>
	[Header("Stop / Start Timing")]
	[Range(0.1f, 2.0f)]
	public float startSpeedupTime = 2.0f;

	[Range(0.1f, 2.0f)]
	public float pickupSlowdownTime = 0.5f;
	
	/// <summary>
	/// SetTrainState maps totalGamesPlayed, with 5 and 20 as the input range, onto this value and
	/// the _final value to produce pickupStopTimePerPassenger. That result is the wait before each
	/// pickup tick.
	/// </summary>
	[Range(0.01f, 2.0f)]
	public float pickupStopTimePerPassenger_init = 0.4f;
	public float pickupStopTimePerPassenger { get; private set; }

	[Range(0.01f, 2.0f)]
	public float pickupStopTimePerPassenger_final = 0.2f;

	[Range(0.1f, 2.0f)]
	public float pickupSpeedupTime = 0.5f;

	[Range(0.1f, 2.0f)]
	public float dropoffSlowdownTime = 0.5f;
	
	[Range(0.01f, 2.0f)]
	public float dropoffStopTimePerPassenger_init = 0.1f;
	public float dropoffStopTimePerPassenger { get; private set; }

	[Range(0.01f, 2.0f)]
	public float dropoffStopTimePerPassenger_final = 0.1f;

	[Range(0.1f, 2.0f)]
	public float dropoffSpeedupTime = 1.0f;

	[Range(0.1f, 2.0f)]
	public float reverseSpeedupTime = 2.0f;

	[Range(0.1f, 2.0f)]
	public float reverseSlowdownTime = 0.5f;

	[Range(0.1f, 2.0f)]
	public float reverseStopTime = 1.0f;
	
	/// <summary>
	/// In reverse, _Update uses this speed in place of the buffer-based target speed.
	/// </summary>
	[Range(0.1f, 6.0f)]
	public float reverseSpeed = 3;
	#endregion
	
	#region game interface
	/// <summary>
	/// Builds only the station display train. It does not remove an earlier station train and does
	/// not touch audio, state, lookahead or passengers.
	/// </summary>
	public void Reset(Transform parent, float moveForwardAmount) {
		GameObject enginePrefab = currentTrain.trainType.prefab_engine; //acquire the CLsaveData trainType
		GameObject coalCarPrefab = currentTrain.trainType.prefab_coal_car; //acquire the CLsaveData trainType
		GameObject carriagePrefab = currentTrain.trainType.prefab_carriage; //acquire the CLsaveData trainType
		int numCoalCars = currentTrain.trainType.startCoalCars; //acquire the CLsaveData trainType
		int numCarriages = currentTrain.trainType.startCarriages + currentTrain.extraCarriages; //acquire the CLsaveData trainType
		
		createTrain (parent, enginePrefab, coalCarPrefab, numCoalCars, carriagePrefab, numCarriages, moveForwardAmount);
	}

	/// <summary>
	/// The order matters. Old objects go first, then the train is built (which also fetches the
	/// audio sources that later sound calls need), and the lookahead is built at the same distance.
	/// The passenger queue is then emptied, and finally the state, steam and bubble are reset.
	/// </summary>
	public void Reset(float moveForwardAmount) {
		destroyTrain();
		destroyLookahead();
		
		GameObject enginePrefab = currentTrain.trainType.prefab_engine; //acquire the CLsaveData trainType
		GameObject coalCarPrefab = currentTrain.trainType.prefab_coal_car; //acquire the CLsaveData trainType
		GameObject carriagePrefab = currentTrain.trainType.prefab_carriage; //acquire the CLsaveData trainType
		int numCoalCars = currentTrain.trainType.startCoalCars; //acquire the CLsaveData trainType
		int numCarriages = currentTrain.trainType.startCarriages + currentTrain.extraCarriages; //acquire the CLsaveData trainType
		
		createTrain (enginePrefab, coalCarPrefab, numCoalCars, carriagePrefab, numCarriages, moveForwardAmount);
		createLookahead (enginePrefab, coalCarPrefab, numCoalCars, carriagePrefab, numCarriages, moveForwardAmount);
		
		// Each passenger carriage seats two and coal cars seat none, so 3 start carriages plus 1
		// extra give 8 seats.
		maxPassengers = numCarriages * 2;
		passengers = new Queue<int>();
		
		SetTrainState (e_trainState.Starting);
		steamReset();
		bubbleReset();
	}
	
	/// <summary>
	/// References start out null, so _Update and the getters need Reset(float) to have run first.
	/// </summary>
	void Start() {
		trainCarriages = null;
		lookaheadCarriages = null;
		trainLoopingAudioSource = null;
		trainOneShotAudioSource = null;
	}
	
	/// <summary>
	/// Taken from the run engine's TrainEngine in createTrain; the sound-playing states in
	/// SetTrainState use it, so the run train must exist before they are entered.
	/// </summary>
	public AudioSource trainOneShotAudioSource { get; private set; }

	
	/// <summary>
	/// Always overwrites the state and age, even when the state is unchanged, and the stopped
	/// states rely on that to restart their per-passenger wait. Entering a stopping state also
	/// recomputes that state's stop time and plays its clip.
	/// </summary>
	public void SetTrainState(e_trainState newTrainState, float forceAge = 0.0f) {
		trainState = newTrainState;
		trainStateAge = forceAge;
		
		switch(trainState) {
		case e_trainState.Starting:
			break;
			
		case e_trainState.StoppingForPickup:
			pickupStopTimePerPassenger = CLutil.MapRange_clamp(CLsaveData.GetInstance().totalGamesPlayed, 5, 20, pickupStopTimePerPassenger_init, pickupStopTimePerPassenger_final);
			trainOneShotAudioSource.PlayOneShot(soundStopForPickup);
			break;
			
		case e_trainState.StartingAfterPickup:
			trainOneShotAudioSource.PlayOneShot(soundStartAfterPickup);
			break;
			
		case e_trainState.StoppingForDropoff:
			dropoffStopTimePerPassenger = CLutil.MapRange_clamp(CLsaveData.GetInstance().totalGamesPlayed, 5, 20, dropoffStopTimePerPassenger_init, dropoffStopTimePerPassenger_final);
			trainOneShotAudioSource.PlayOneShot(soundStopForDropoff);
			break;
			
		case e_trainState.StartingAfterDropoff:
			trainOneShotAudioSource.PlayOneShot(soundStartAfterDropoff);
			break;
			
		case e_trainState.StartingToReverse:
			break;
			
		case e_trainState.StoppingReversing:
			break;
			
		// Silences the engine loop at once instead of waiting for the next _Update.
		case e_trainState.Crashed:
			StopTrainSound();
			break;
			
		default:
			break;
		}
	}

	public void StopTrainSound() {
        checkTrainSoundIsNotPlaying();
    }
	
	/// <summary>
	/// Stops the loop and zeroes its volume, writing a property only when its value differs.
	/// </summary>
	void checkTrainSoundIsNotPlaying() {
		if(trainLoopingAudioSource.isPlaying) {
			trainLoopingAudioSource.Stop();
		}
		
		if(trainLoopingAudioSource.volume != 0) {
			trainLoopingAudioSource.volume = 0;
		}
	}

	/// <summary>
	/// Sets full volume and the given pitch, then starts the loop if it is not already playing.
	/// </summary>
	void checkTrainSoundIsPlaying(float pitch) {
		if(trainLoopingAudioSource.volume != 1) {
			trainLoopingAudioSource.volume = 1;
		}

		if(trainLoopingAudioSource.pitch != pitch) {
			trainLoopingAudioSource.pitch = pitch;
		}

		if(!trainLoopingAudioSource.isPlaying) {
			trainLoopingAudioSource.Play();
		}
	}
	
	/// <summary>
	/// Per-frame step driven by Game. A deltaTime of zero or less returns before anything,
	/// including the bubble and steam, so a paused game freezes the train completely.
	/// </summary>
	public void _Update(float deltaTime) {

		if(deltaTime <= 0) {
			return;
		}
		
		// The previous age lets Starting detect the single frame in which the age crosses zero.
		float oldAge = trainStateAge;
		trainStateAge += deltaTime;
		
		//begin the big switch
		float speedFactor;
		bool trainSoundPlaying;
		switch(trainState) {
			
		case e_trainState.Starting:
			// Plays once per entry into Starting; a negative forceAge delays the sound until the
			// age passes zero.
			if(oldAge <= 0 && trainStateAge > 0) {
				trainOneShotAudioSource.PlayOneShot(soundStart);
			}
			
			// The engine loop stays off for the first 0.4 s of each restart and starts after that.
			if(trainStateAge > 0.4f) {  trainSoundPlaying=true;  } else {  trainSoundPlaying=false; }
			
			// Here speedFactor is signed. It runs from 0 to 1 forward and from 0 to -1 in
			// reverse, and the frame's move is speed times speedFactor times deltaTime.
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, startSpeedupTime, 0, 1);
			// At default settings the train reaches Normal 2 s after starting.
			if(trainStateAge >= startSpeedupTime) {
				SetTrainState(e_trainState.Normal);
			}
			break;
			
		case e_trainState.StoppingForPickup:
			trainSoundPlaying = false;
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, pickupSlowdownTime, 1, 0);
			if(trainStateAge >= pickupSlowdownTime) {
				// Random.value lies in [0,1], so roughly one pickup stop in ten plays the
				// all-aboard clip.
				if(UnityEngine.Random.value > 0.9f) {
					trainOneShotAudioSource.PlayOneShot(soundAllAboard);
				}
				SetTrainState(e_trainState.StoppedForPickup);
			}
			break;
			
		case e_trainState.StoppedForPickup:
			trainSoundPlaying = false;
			speedFactor = 0;
			// Each time the age reaches the per-passenger time, Game handles one tick. Until a
			// tick reports finished, re-entering the same state resets the age to zero, so three
			// unfinished ticks and one finished at 0.4 s keep the train stopped for about 1.6 s.
			if(trainStateAge >= pickupStopTimePerPassenger) {
				bool finished = Game.GetInstance().OnTrainDoPickup();
				if(finished) {
					SetTrainState(e_trainState.StartingAfterPickup);
				}
				else {
					SetTrainState(e_trainState.StoppedForPickup);
				}
			}
			break;
			
		case e_trainState.StartingAfterPickup:
			if(trainStateAge > 0.4f) {  trainSoundPlaying=true;  } else {  trainSoundPlaying=false; }
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, pickupSpeedupTime, 0, 1);
			if(trainStateAge >= pickupSpeedupTime) {
				SetTrainState(e_trainState.Normal);
			}
			break;

		case e_trainState.StoppingForDropoff:
			trainSoundPlaying = false;
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, dropoffSlowdownTime, 1, 0);
			if(trainStateAge >= dropoffSlowdownTime) {
				SetTrainState(e_trainState.StoppedForDropoff);
			}
			break;
			
		case e_trainState.StoppedForDropoff:
			trainSoundPlaying = false;
			speedFactor = 0;
			// Uses the same tick-and-reset wait as the pickup stop, with the drop-off interval and
			// Game.OnTrainDoDropoff.
			if(trainStateAge >= dropoffStopTimePerPassenger) {
				bool finished = Game.GetInstance().OnTrainDoDropoff();
				if(finished) {
					SetTrainState(e_trainState.StartingAfterDropoff);
				}
				else {
					SetTrainState(e_trainState.StoppedForDropoff);
				}
			}
			break;
			
		case e_trainState.StartingAfterDropoff:
			if(trainStateAge > 0.4f) {  trainSoundPlaying=true;  } else {  trainSoundPlaying=false; }
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, dropoffSpeedupTime, 0, 1);
			if(trainStateAge >= dropoffSpeedupTime) {
				SetTrainState(e_trainState.Normal);
			}
			break;
			
		// The train stands still with the loop off until something else changes the state.
		case e_trainState.Crashed:
			trainSoundPlaying = false;
			speedFactor = 0;
			break;
			
		case e_trainState.StartingToReverse:
			if(trainStateAge > 0.4f) {  trainSoundPlaying=true;  } else {  trainSoundPlaying=false; }
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, reverseSpeedupTime, 0, -1);
			if(trainStateAge >= reverseSpeedupTime) {
				SetTrainState(e_trainState.Reversing);
			}
			break;
			
		// Full reverse with no timed exit; something outside this switch has to set
		// StoppingReversing.
		case e_trainState.Reversing:
			trainSoundPlaying=true;
			speedFactor = -1;
			break;
			
		case e_trainState.StoppingReversing:
			trainSoundPlaying=false;
			speedFactor = CLutil.MapRange_clamp(trainStateAge, 0, reverseSlowdownTime, -1, 0);
			if(trainStateAge >= reverseSlowdownTime) {
				SetTrainState(e_trainState.StoppedAfterReversing);
			}
			break;
			
		case e_trainState.StoppedAfterReversing:
			trainSoundPlaying=false;
			speedFactor = 0;
			// After the pause the train restarts forward through Starting, which replays the start
			// sound.
			if(trainStateAge >= reverseStopTime) {
				SetTrainState(e_trainState.Starting);
			}
			break;
			
		// Reached only by Normal, where the train runs at full target speed with the loop on.
		default:
			trainSoundPlaying=true;
			speedFactor = 1;
			break;
		}
		
		if(!trainSoundPlaying) {
			checkTrainSoundIsNotPlaying();
		}
		else {
			float baseSpeed = Game.GetInstance().GetBufferAndBaseTrainSpeed();
			float pitch;
			// Going forward, base speed maps onto pitch with 5 and 10 as the input range and 0.8
			// and 1.2 as the output ends; reverse uses a fixed 0.8.
			if(speedFactor>=0) {
				pitch = CLutil.MapRange_clamp(baseSpeed, 5, 10, 0.8f, 1.2f);
			}
			else {
				pitch = 0.8f;
			}
			checkTrainSoundIsPlaying(pitch);
		}
		

		// Called every frame, even while stopped or reversing, so currentTrainSpeed keeps
		// following the buffer distance.
		float targetTrainSpeed = getTargetTrainSpeed();
		float moveSpeed;
		if(speedFactor>=0) {
			moveSpeed = targetTrainSpeed;
		}
		else {
			moveSpeed = reverseSpeed;
		}
		float forwardVelocity = moveSpeed*speedFactor;
		// For example, a target of 8 with speedFactor 0.5 and deltaTime 0.02 gives 0.08 units this
		// frame. In reverse, 3 * -1 * 0.02 gives -0.06.
		float forwardMove = forwardVelocity * deltaTime;
		// This limit on how far past the track end the cars may run comes from the TrackList on
		// this same object.
		float maxDistPastEnd = GetComponent<TrackList>().GetBufferDistancePastEnd();

		#region train moving code
		bool crashExactlyAtEnd = false;
		// A stopped train (move 0) also takes this branch, so every car still refreshes its pose.
		if(forwardMove>=0) {		
			int count = trainCarriages.Length;
			for(int i=0;i<count;++i) {
				float distanceMoved = trainCarriages[i].MoveForward(forwardMove, maxDistPastEnd);
				// Only the engine's result clamps the rest: later cars move no farther than the
				// engine did, which keeps the spacing. A crash is flagged only when a positive
				// move yields zero, so a stopped engine never triggers one.
				if(i==0 && distanceMoved<forwardMove) {
					if(distanceMoved==0) {
						crashExactlyAtEnd = true;
					}
					forwardMove = distanceMoved;
				}
			}

			#region lookahead code
			// The lookahead creeps ahead up to one unit per frame, whatever the train's speed,
			// with no allowance past the track end. It holds still while a collision is reported
			// and resumes when OnLookaheadCollisionEnd clears the flag.
			if(!lookaheadCollision) {
				forwardMove = 1; // just so we aren't gonna clamp the lookahead below!
				// Each later lookahead car moves no farther than the shortest move made before it,
				// so the lookahead stays in formation.
				count = lookaheadCarriages.Length;for(int i=0;i<count;++i) {
					float distanceMoved = lookaheadCarriages[i].MoveForward(forwardMove, 0);
					if(distanceMoved<forwardMove) {
						forwardMove = distanceMoved;
					}
				}
			}
			#endregion
		}
		else {
			// Negating gives a positive distance, and the train and lookahead back up by the same
			// amount so their gap is kept.
			forwardMove = -forwardMove;
			MoveBackward(forwardMove);
			MoveLookaheadBackward(forwardMove);
		}
		#endregion

		#region bubble code
		bubbleUpdate(deltaTime);
		#endregion _Update
		
		// The crash state is set only after this frame's movement and bubble update have used the
		// final positions.
		if(crashExactlyAtEnd == true) {
			SetTrainState(e_trainState.Crashed);
		}
        // Steam runs last so it reads the engine where it ended this frame.
        steamUpdate();
    }
	
	/// <summary>
	/// The speed multiplier is 0.9 when the engine is nearer the buffer than Game's target
	/// distance. Otherwise it runs from 1.0 at the target distance toward a cap at target plus an
	/// offset, where the cap and offset come from Game's curves at this game's distance, blended by
	/// totalGamesPlayed over 5 to 20. For example, base 6 inside the target distance gives 5.4.
	/// </summary>
	float getTargetTrainSpeed() {
		float baseTrainSpeed = Game.GetInstance().GetBufferAndBaseTrainSpeed();
		
		float dist = GetFrontDistanceFromBuffer();
		float targetSpeedMultiplier;
		float targetDist = Game.GetInstance().GetTrainTargetDistanceBehind();
		if(dist<targetDist) {
			targetSpeedMultiplier = 0.9f;
		}
		else {
			Game game = Game.GetInstance();
			float maxMult_init = game.trainMaxSpeedMultiplier_initial.ValueForInput(game.distanceTravelledThisGame);
			float maxMult_final = game.trainMaxSpeedMultiplier_final.ValueForInput(game.distanceTravelledThisGame);
			float maxSpeedOffset_init = game.trainMaxSpeedOffset_initial.ValueForInput(game.distanceTravelledThisGame);
			float maxSpeedOffset_final = game.trainMaxSpeedOffset_final.ValueForInput(game.distanceTravelledThisGame);
			float max = CLutil.MapRange_clamp(CLsaveData.GetInstance().totalGamesPlayed, 5, 20, maxMult_init, maxMult_final);
			float scaled_maxSpeedOffset = CLutil.MapRange_clamp(CLsaveData.GetInstance().totalGamesPlayed, 5, 20, maxSpeedOffset_init, maxSpeedOffset_final);
			targetSpeedMultiplier = CLutil.MapRange_clamp(dist, targetDist, targetDist+scaled_maxSpeedOffset, 1.0f, max);
		}
		currentTrainSpeed = baseTrainSpeed*targetSpeedMultiplier;
		return currentTrainSpeed;
	}
	
	/// <summary>
	/// The parent's position is saved because the engine constructor moves the parent to the
	/// engine's front. Each car is then parented with its world pose kept, so rotating the parent
	/// to 90° yaw and scaling it by 1.7 pivots the whole train about the engine front, and
	/// restoring the saved position carries the train there.
	/// </summary>
	void createTrain(Transform parent, GameObject enginePrefab, GameObject coalCarPrefab, int numCoalCars, GameObject carriagePrefab, int numCarriages, float moveForwardAmount) {
		Vector3 parentPos = parent.position;
		TrackList trackList = Game.GetInstance().trackList;
		float initialDist = moveForwardAmount;
		int extraCoalCar = 0;
		// A train type with no coal cars but a coal car prefab gets one coal car at the tail,
		// after the passenger carriages, so the array holds 1 + 0 + numCarriages + 1.
		if(numCoalCars==0 && coalCarPrefab!=null) {
			extraCoalCar = 1;
		}
		trainCarriages_station = new TrainCarriage[1+numCoalCars+numCarriages+extraCoalCar];
		int c = 0;
		trainCarriages_station[c++] = new TrainCarriage(parent, trackList, initialDist, carriageLength, enginePrefab, c);
		TrainEngine trainEngine = trainCarriages_station[0].gameObject.GetComponentInChildren<TrainEngine>();
		for(int i=0;i<numCoalCars;++i) {
			// Car c's front sits c steps of carriageLength+carriageGap behind the engine's front.
			// With moveForwardAmount 5 and the defaults, c=1 gives 4.2 and c=2 gives 3.4.
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			trainCarriages_station[c++] = new TrainCarriage(parent, trackList, initialDist, carriageLength, coalCarPrefab, c);
		}
		for(int i=0;i<numCarriages;++i) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			trainCarriages_station[c++] = new TrainCarriage(parent, trackList, initialDist, carriageLength, carriagePrefab, c);
		}
		if(extraCoalCar!=0) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			trainCarriages_station[c++] = new TrainCarriage(parent, trackList, initialDist, carriageLength, coalCarPrefab, c);
		}
		parent.rotation = Quaternion.Euler(new Vector3(0,90,0));
		parent.localScale = new Vector3 (1.7f,1.7f,1.7f);
		parent.position = parentPos;
	}

	/// <summary>
	/// Builds the run's train with the same layout as the station overload and caches the engine's
	/// two audio sources. The engine prefab must carry a TrainEngine on itself or a child.
	/// </summary>
	void createTrain(GameObject enginePrefab, GameObject coalCarPrefab, int numCoalCars, GameObject carriagePrefab, int numCarriages, float moveForwardAmount) {
		TrackList trackList = Game.GetInstance().trackList;
		float initialDist = moveForwardAmount;
		int extraCoalCar = 0;
		if(numCoalCars==0 && coalCarPrefab!=null) {
			extraCoalCar = 1;
		}
		trainCarriages = new TrainCarriage[1+numCoalCars+numCarriages+extraCoalCar];
		int c = 0;
		trainCarriages[c++] = new TrainCarriage(trackList, initialDist, carriageLength, enginePrefab);
		TrainEngine trainEngine = trainCarriages[0].gameObject.GetComponentInChildren<TrainEngine>();
		trainLoopingAudioSource = trainEngine.loopingAudioSource;
		trainOneShotAudioSource = trainEngine.oneShotAudioSource;
		for(int i=0;i<numCoalCars;++i) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			trainCarriages[c++] = new TrainCarriage(trackList, initialDist, carriageLength, coalCarPrefab);
		}
		for(int i=0;i<numCarriages;++i) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			trainCarriages[c++] = new TrainCarriage(trackList, initialDist, carriageLength, carriagePrefab);
		}
		if(extraCoalCar!=0) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			trainCarriages[c++] = new TrainCarriage(trackList, initialDist, carriageLength, coalCarPrefab);
		}
	}
	
	/// <summary>
	/// Does nothing when no train exists, and it leaves the station display train alone.
	/// </summary>
	void destroyTrain() {
		if(trainCarriages!=null) {
			for(int i=0; i<trainCarriages.Length; ++i) {
				if(trainCarriages[i]!=null) {
					Destroy(trainCarriages[i].gameObject);
					trainCarriages[i] = null;
				}
			}
			trainCarriages = null;
			trainLoopingAudioSource = null;
			trainOneShotAudioSource = null;
		}
	}

	/// <summary>
	/// Walks from the tail to the engine, and each car moves no farther than the one behind it
	/// managed, so a tail stopped at the track start holds the whole train back.
	/// </summary>
	public void MoveBackward(float moveDist) {
		int count = trainCarriages.Length;
		for(int i=count-1;i>=0;--i) {
			float distanceMoved = trainCarriages[i].MoveBackward(moveDist);
			if(distanceMoved<moveDist) {
				moveDist = distanceMoved;
			}
		}
	}

	/// <summary>
	/// The track segment the lookahead's front has reached, which tells how far ahead the track is
	/// known to be clear.
	/// </summary>
	public int GetLookaheadTrackSegmentNum() {
		return lookaheadCarriages[0].frontPos.trackSegmentNum;
	}

	public bool HasLookaheadCollision() {
		return lookaheadCollision;
	}

	/// <summary>
	/// Gives the along-track gap between the lookahead's front and the engine's front, and 99999
	/// when no collision is reported.
	/// </summary>
	public float GetLookaheadCollisionDistanceFromTrain() {
		if(lookaheadCollision == true) {
			return lookaheadCarriages[0].frontPos.totalDistanceMoved - trainCarriages[0].frontPos.totalDistanceMoved;
		}
		return 99999;
	}

	/// <summary>
	/// Builds the same layout as the run train without the extra tail coal car. Each car is
	/// stripped and moved to its own layer, and the collision flag starts cleared.
	/// </summary>
	void createLookahead(GameObject enginePrefab, GameObject coalCarPrefab, int numCoalCars, GameObject carriagePrefab, int numCarriages, float moveForwardAmount) {
		TrackList trackList = Game.GetInstance().trackList;
		float initialDist = moveForwardAmount;
		lookaheadCarriages = new TrainCarriage[1+numCoalCars+numCarriages];
		lookaheadCollision = false;
		int c = 0;

		lookaheadCarriages[c] = new TrainCarriage(trackList, initialDist, carriageLength, enginePrefab);
		makeInvisibleAndSetLayer(lookaheadCarriages[c++].gameObject);
		for(int i=0;i<numCoalCars;++i) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			lookaheadCarriages[c] = new TrainCarriage(trackList, initialDist, carriageLength, coalCarPrefab);
			makeInvisibleAndSetLayer(lookaheadCarriages[c++].gameObject);
		}
		for(int i=0;i<numCarriages;++i) {
			initialDist = moveForwardAmount - (carriageLength+carriageGap)*c;
			lookaheadCarriages[c] = new TrainCarriage(trackList, initialDist, carriageLength, carriagePrefab);
			makeInvisibleAndSetLayer(lookaheadCarriages[c++].gameObject);
		}
	}

	/// <summary>
	/// Disables and removes the first MeshRenderer found on the object or any descendant, including
	/// inactive ones, then destroys every child. Only the root object remains, on the
	/// TrainLookahead layer and with a suffixed name.
	/// </summary>
	void makeInvisibleAndSetLayer(GameObject gameObject) {
		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if(meshRenderer==null) {
			meshRenderer = gameObject.GetComponentInChildren<MeshRenderer>(true);
		}
		meshRenderer.enabled = false;
		Destroy(meshRenderer);
		
		for(int i=gameObject.transform.childCount-1;i>=0;--i) {
			Destroy(gameObject.transform.GetChild(i).gameObject);
		}

		gameObject.layer = LayerMask.NameToLayer("TrainLookahead");
		gameObject.name += " - lookahead";
	}
	
	void destroyLookahead() {
		if(lookaheadCarriages!=null) {
			for(int i=0; i<lookaheadCarriages.Length; ++i) {
				if(lookaheadCarriages[i]!=null) {
					Destroy(lookaheadCarriages[i].gameObject);
					lookaheadCarriages[i] = null;
				}
			}
			
			lookaheadCarriages = null;
		}
	}
	
	public void MoveLookaheadBackward(float moveDist) {
		int count = lookaheadCarriages.Length;
		for(int i=count-1;i>=0;--i) {
			float distanceMoved = lookaheadCarriages[i].MoveBackward(moveDist);
			if(distanceMoved<moveDist) {
				moveDist = distanceMoved;
			}
		}
	}
	
	/// <summary>
	/// These two callbacks set and clear the flag that freezes the lookahead's advance in _Update.
	/// </summary>
	public void OnLookaheadCollisionStart() {
		lookaheadCollision = true;
	}

	public void OnLookaheadCollisionEnd() {
		lookaheadCollision = false;
	}
	#endregion
	#endregion

	#region train member vars
	/// <summary>
	/// currentTrain is the train chosen through SetCurrentTrain; trainCarriages holds the run's
	/// train and trainCarriages_station the display train, each ordered engine, coal cars,
	/// carriages, then the optional tail coal car.
	/// </summary>
	CLsaveData.OwnedTrain currentTrain;
	TrainCarriage[] trainCarriages;
	TrainCarriage[] trainCarriages_station;
	AudioSource trainLoopingAudioSource;
	float extraTrainSpeed;
	float currentTrainSpeed;
	float maxAcceleration;
	float maxDeceleration;
	
	float timeSinceLastHelp;
	bool helpAvailable;
	int lastNumSegmentsFromTrackEnd;

	float lastTrainDistanceFromBuffer;

	/// <summary>
	/// The hidden copy that runs ahead of the train, with lookaheadCollision as its freeze flag.
	/// </summary>
	TrainCarriage[] lookaheadCarriages;
	bool lookaheadCollision;
	#endregion
	
	#region passengers
	/// <summary>
	/// Character IDs on board, kept first in, first out, so RemovePassenger returns whoever boarded
	/// earliest.
	/// </summary>
	Queue<int> passengers;
	public int GetNumPassengers() {
		return passengers.Count;
	}
	
	int numPassengers;

	public int GetNumSpaces() {
		return maxPassengers-passengers.Count;
	}
	
	int maxPassengers;
	/// <summary>
	/// Silently ignores a passenger once all maxPassengers seats are taken.
	/// </summary>
	public void AddPassenger(int characterID) {
		if(passengers.Count<maxPassengers) {
			passengers.Enqueue(characterID);
		}
	}
	
	/// <summary>
	/// Queue.Dequeue throws InvalidOperationException on an empty queue, so callers must check
	/// GetNumPassengers first.
	/// </summary>
	public int RemovePassenger() {
		int characterID = passengers.Dequeue();
		return characterID;
	}
	
	public int GetMaxPassengers() {
		return maxPassengers;
	}
	#endregion

	#region steam
	/// <summary>
	/// The point of the last run-train puff; stationSteamUpdate also writes it.
	/// </summary>
	Vector3 lastSteamPos;
	
	void steamReset() {
		lastSteamPos = Vector3.zero;
	}
	
	/// <summary>
	/// Emits nothing while battery saver is on or Game.noSteam is set. The x part of the offset
	/// goes along the engine's forward direction and the y part is added straight up.
	/// </summary>
	void steamUpdate() {
		if(CLsaveData.GetInstance().batterySaverEnabled) {
			return;
		}

		Vector3 trainPos;
		float trainRot;
		GetTrainPositionAndRotation(out trainPos, out trainRot);

		trainPos += currentTrain.trainType.steamEmitOffset.x * trainCarriages[0].gameObject.transform.forward;
		trainPos.y += currentTrain.trainType.steamEmitOffset.y;

		if(currentTrain.trainType.emitsSteam) {
			// A new puff spawns in every frame where the offset point moved since the last puff,
			// so a stopped train emits none.
			if((trainPos - lastSteamPos).magnitude > 0 && Game.GetInstance().noSteam == false) {
				lastSteamPos = trainPos;
				GameObject steam = Instantiate(prefab_steam, trainPos, Quaternion.identity);
				steam.transform.parent = Game.GetInstance().dynamicObjectParent;
                
				Vector3 angles = steam.transform.eulerAngles;
				angles.y = trainRot;
				steam.transform.eulerAngles = angles;
			}
		}
	}

	/// <summary>
	/// Works on the station engine and emits one unit higher than the run train. With isCreate it
	/// spawns two puffs under the given parent, the second 0.2 lower in world x and 0.2 higher.
	/// </summary>
	public void stationSteamUpdate(Vector3 recordPos,Transform parent, bool isCreate)
    {
		Vector3 trainPos;
		float trainRot;
		GetStationTrainPositionAndRotation(out trainPos, out trainRot);

		trainPos += currentTrain.trainType.steamEmitOffset.x * trainCarriages_station[0].gameObject.transform.forward;
        trainPos.y += currentTrain.trainType.steamEmitOffset.y+1.0f;
        
        if (currentTrain.trainType.emitsSteam) {
            if(isCreate) {
                lastSteamPos = trainPos;
                GameObject steam = Instantiate(prefab_stationSteam, trainPos, Quaternion.identity);
                steam.transform.parent = parent;

                Vector3 angles = steam.transform.eulerAngles;
                angles.y = trainRot;
                steam.transform.eulerAngles = angles;

                trainPos.x -= 0.2f;
                trainPos.y += 0.2f;
                GameObject secondSteam = Instantiate(prefab_stationSteam, trainPos, Quaternion.identity);
                secondSteam.transform.parent = parent;
                
                Vector3 secondAngles = secondSteam.transform.eulerAngles;
                secondAngles.y = trainRot;
                secondSteam.transform.eulerAngles = secondAngles;
            }
		}
	}
	#endregion
	
	#region bubbles
	public enum e_bubbleType { None, AboutToCrash, AvertedCrash, Crashed, Full, Fuel, Repair } //makes no sense for train to know about these...
	/// <summary>
	/// The current bubble kind, its live object and the seconds since it was set.
	/// </summary>
	e_bubbleType bubbleType;
	GameObject bubble;
	float bubbleAge;
	
	void bubbleReset() {
		SetBubbleType(e_bubbleType.None);
	}
	
	/// <summary>
	/// Acts only on a change of type, so setting the same type again neither respawns nor resets
	/// the age. The old bubble is removed, and for any type but None a new one spawns at the engine
	/// front plus bubbleOffset.
	/// </summary>
	public void SetBubbleType(e_bubbleType newBubbleType) {
		if(newBubbleType != bubbleType) {
			Destroy(bubble);
			bubble = null;
			
			bubbleType = newBubbleType;
			bubbleAge = 0;
			
			GameObject bubblePrefab = null;
			switch(bubbleType) {
			case e_bubbleType.None: break;
			case e_bubbleType.AboutToCrash: bubblePrefab = prefab_bubble_aboutToCrash; break;
			case e_bubbleType.AvertedCrash: bubblePrefab = prefab_bubble_avertedCrash; break;
			case e_bubbleType.Crashed: bubblePrefab = prefab_bubble_Crashed; break;
			case e_bubbleType.Full: bubblePrefab = prefab_bubble_Full; break;
			case e_bubbleType.Fuel: bubblePrefab = prefab_bubble_Fuel; break;
			case e_bubbleType.Repair: bubblePrefab = prefab_bubble_Repair; break;
			}
			
			if(bubblePrefab!=null) {
				bubble = Instantiate(bubblePrefab, GetFrontPos() + bubbleOffset, Quaternion.identity);
				bubble.transform.parent = Game.GetInstance().dynamicObjectParent;
			}
		}
	}
	
	public e_bubbleType GetBubbleType() {
		return bubbleType;
	}
	
	[Header("Bubble")]
	public Vector3 bubbleOffset;
	
	/// <summary>
	/// AvertedCrash clears itself after 2 s and every other bubble stays until changed, following
	/// the engine front each frame.
	/// </summary>
	void bubbleUpdate(float deltaTime) {
		bubbleAge += deltaTime;
		if(bubbleType == e_bubbleType.AvertedCrash) {
			if(bubbleAge >= 2) {
				SetBubbleType(e_bubbleType.None);
			}
		}
		
		if(bubble!=null) {
			bubble.transform.position = GetFrontPos() + bubbleOffset;
		}
	}
	#endregion

	#region get train position code
	/// <summary>
	/// These getters read the engine's front point and need the run train to be built.
	/// </summary>
	public Vector3 GetFrontPos() {
		return trainCarriages[0].frontPos.currentPos;
	}
	
	public float GetFrontZ() {
		return trainCarriages[0].frontPos.currentPos.z;
    }

	public int GetFrontTrackSegmentNum() {
		return trainCarriages[0].frontPos.trackSegmentNum;
	}
	
	public float GetFrontDistanceFromStart() {
		return trainCarriages[0].frontPos.totalDistanceMoved;
	}
	
	/// <summary>
	/// Positive while the engine has not reached the buffer; for example, a buffer at 100 and a
	/// front at 92 give 8.
	/// </summary>
	public float GetFrontDistanceFromBuffer() {
		float dist = trainCarriages[0].frontPos.totalDistanceMoved;
		float bufferDist = GetComponent<TrackList>().GetBufferDistanceFromStart();
		return bufferDist - dist;
	}

	/// <summary>
	/// Uses the engine object's transform rather than its track point, so the result reflects
	/// setOrientation's pose.
	/// </summary>
	public void GetTrainPositionAndRotation(out Vector3 trainPos, out float trainRot) {
		trainPos = trainCarriages[0].gameObject.transform.position;
		trainRot = trainCarriages[0].gameObject.transform.rotation.eulerAngles.y;
	}

	public void GetStationTrainPositionAndRotation(out Vector3 trainPos, out float trainRot) {
		trainPos = trainCarriages_station[0].gameObject.transform.position;
		trainRot = trainCarriages_station[0].gameObject.transform.rotation.eulerAngles.y;
	}
	#endregion
	
}
