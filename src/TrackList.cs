using UnityEngine;
using System.Collections.Generic;


//==========================================================================
// Class to manage the list of track items laid out during the main game.
//==========================================================================

public class TrackList : MonoBehaviour
{
  // Track piece prefabs for a particular game.
  public GameObject prefab_buffer_handcar;              // Buffer to follow track, either handcar or train
  public GameObject prefab_buffer_train;                // But track buffer will be replaced on restart if different
  public GameObject prefab_buffer_mapHandcar;           // Handcar to use when map is shown (camera facing backwards)
  public GameObject prefab_track_end_quarter;           // Track end piece for when train buffer is within half a piece from the end
  public GameObject prefab_track_end_half;              // Track end piece for when train buffer is past half a track piece from the end

	//--------------------------------------------------------------------------
	// PUBLIC FUNCTIONS
	//--------------------------------------------------------------------------

  // Definition of a position along track
  public struct TrackPos
  {
    /// <summary>
    /// Index into trackList; may equal trackList.Count, which means the position is past the last
    /// piece and only distancePastEnd is meaningful.
    /// </summary>
    public int trackSegmentNum;          // Track piece entry in trackList
    /// <summary>
    /// Always kept below waypoints.Length - 1 while the position is within a piece, so
    /// waypoints[trackSectionIndex+1] exists.
    /// </summary>
    public int trackSectionIndex;        // Section within this piece between waypoints[trackSectionIndex] and waypoints[trackSectionIndex+1]
		public float trackSectionFrac;       //   and a fractional distance along that
		public Vector3 currentPos;
		public Vector3 currentRot;
    /// <summary>
    /// Increased by forward moves and decreased by backward moves; ResetBufferDistance can
    /// overwrite it.
    /// </summary>
    public float totalDistanceMoved;     // Total distance along track of this position from start (which should be trackStart)
    public bool hasPassedEnd;            // Has this position passed the end of the defined track?
    public float distancePastEnd;        // How for have we moved past the current track end

    // Functions
		public void Reset()
		{
      trackSegmentNum = 0;
      trackSectionIndex = 0;
      trackSectionFrac = 0.0f;
      currentPos = Vector3.zero;
      currentRot = Vector3.zero;
      totalDistanceMoved = 0.0f;
      hasPassedEnd = false;
      distancePastEnd = 0.0f;
		}
  }

	/// <summary>
	/// Clears every piece, including fixed ones, then recreates the buffer and end markers. The
	/// handcar or train prefab is picked by useHandcar at this moment.
	/// </summary>
	public void Reset()
	{
		// Pieces are removed from the back. Entries whose locators were already destroyed by
		// RemoveTrackBeforeZ have null trackLocators and are only dropped from the list.
		while (trackList.Count > 0)
		{
			if (trackList[trackList.Count - 1].trackLocators != null)
				Destroy (trackList[trackList.Count - 1].trackLocators.gameObject);
			trackList.RemoveAt(trackList.Count - 1);
		}
		trackLength = 0.0f;
		if (buffer) {
			Destroy (buffer);
			buffer = null;
		}
    if (trackEndQuarter) {
      Destroy (trackEndQuarter);
			trackEndQuarter = null;
		}
		if (trackEndHalf) {
			Destroy (trackEndHalf);
			trackEndHalf = null;
		}

    // Initialise buffer and track start
    buffer = Instantiate(useHandcar ? prefab_buffer_handcar : prefab_buffer_train);

    // Choose characters for show
    if (useHandcar)
    {
      HandCar handcarComponent = buffer.GetComponent<HandCar>();
      CharacterTypes characterTypes = GameManager.GetInstance().characterTypes;
      if (handcarComponent != null && characterTypes != null)
      {
        GameObject characterPrefab1;
        GameObject characterPrefab2;
        characterTypes.ChooseHandCarCharacterPair(out characterPrefab1, out characterPrefab2, CLsaveData.GetInstance().trySelectCharaterId);

        // Instantiate them as children of the handcar
        GameObject character = Instantiate(characterPrefab1);
        character.transform.SetParent(handcarComponent.characterLocator1, false);
        character = Instantiate(characterPrefab2);
        character.transform.SetParent(handcarComponent.characterLocator2, false);
      }
    }

    // Parent is set after the characters are attached, so they move with the buffer.
    buffer.transform.parent = Game.GetInstance().trackParent;
		// The buffer restarts at segment 0. It is not placed until setBufferPos runs on the next
		// move.
		bufferTrackPos.Reset ();

    // Track ends
    if (prefab_track_end_quarter != null)
    {
      trackEndQuarter = Instantiate(prefab_track_end_quarter);
      trackEndQuarter.transform.parent = Game.GetInstance().trackParent;
    }
		if (prefab_track_end_half != null)
		{
			trackEndHalf = Instantiate(prefab_track_end_half);
			trackEndHalf.transform.parent = Game.GetInstance().trackParent;
		}
	}

  public bool IsFixedTrack(int segmentNum)
  {
    return trackList[segmentNum].isFixed;
  }

	//-------------------------------
	// TRACK QUERY FUNCTIONS
	//-------------------------------

  // Get Z at start of track
	public float GetStartZ()
	{
		return startPos.z;
  }

  // Set start pos
  public void SetStartPos(Vector3 v)
  {
    startPos = v;
  }

	// How many active track segments
	public int GetNumTrackSegments()
	{
		return trackList.Count;
	}

	public float GetTrackEndZ()
	{
		// Throws if no track has been added yet. The same holds for every query of the last entry
		// below.
		TrackListEntry trackListEntry = trackList[trackList.Count - 1];
		return trackListEntry.endPos.z;
	}

	// Get rounded-off rotation of end of track for construction direction
	public int GetTrackEndDirection()
	{
		TrackListEntry trackListEntry = trackList[trackList.Count - 1];
		// Turns the snapped Y rotation into a quarter-turn count. For example, 270 becomes 3, and
		// 360 wraps to 0.
		return (Mathf.RoundToInt(trackListEntry.endRot.y / 90.0f) % 4);
	}

	public void GetTrackEndPositionAndRotation(out Vector3 pos, out float rot)
	{
		TrackListEntry trackListEntry = trackList[trackList.Count - 1];
		pos = trackListEntry.endPos;
		rot = trackListEntry.endRot.y;
	}

	public bool DoesAnyTrackStartAtPosition(Vector3 pos)
	{
		foreach(TrackListEntry trackListEntry in trackList)
		{
			if (trackListEntry.trackLocators != null)
			{
				Vector3 offset = pos - trackListEntry.trackLocators.pathStart.transform.position;
				// A tolerance of 0.1 allows for float drift in locator positions, while end points
				// are snapped to whole units.
				if (offset.magnitude < 0.1f)
					return true;
			}
		}
		return false;
	}

	public bool DoesAnyTrackStartOrEndAtPosition(Vector3 pos)
	{
		foreach(TrackListEntry trackListEntry in trackList)
		{
			if (trackListEntry.trackLocators != null)
			{
				Vector3 offsetStart = pos - trackListEntry.trackLocators.pathStart.transform.position;
				if (offsetStart.magnitude < 0.1f)
					return true;
				Vector3 offsetEnd = pos - trackListEntry.trackLocators.pathEnd.transform.position;
				if (offsetEnd.magnitude < 0.1f)
					return true;
			}
		}
		return false;
	}
		
	/// <summary>
	/// Gives the grid cell one unit ahead of the track end in its facing direction. For example, an
	/// end at (3,0,5) facing 90 degrees gives x=4, z=5.
	/// </summary>
	public void GetTrackCoordsAndDirection(out float x, out float z, out int direction)
	{
		Vector3 pos;
		float rot;
		GetTrackEndPositionAndRotation(out pos, out rot);
		direction = Mathf.RoundToInt(rot / 90.0f) % 4;
		switch (direction) {
		case 0:
			x = pos.x;
			z = pos.z + 1;
			break;
		case 1:
			x = pos.x + 1;
			z = pos.z;
			break;
		case 2:
			x = pos.x;
			z = pos.z - 1;
			break;
		case 3:
			x = pos.x - 1;
			z = pos.z;
			break;
		// Any direction outside 0 to 3 gives (0,0).
		default:
			x = 0;
			z = 0;
			break;
		}
	}

	//-------------------------------
	// BUFFER TRACK POSITION STUFF
	//-------------------------------

	// Get distance from start of track to buffer train
	public float GetBufferDistanceFromStart()
	{
		return(bufferTrackPos.totalDistanceMoved);
	}

	// Get offset distance of buffer train beyond end of track (or distance to end of track if not yet gone beyond it)
	public string GetBufferOffsetString()
	{
		if (bufferTrackPos.hasPassedEnd)
			return "past end " + bufferTrackPos.distancePastEnd;
		// This is a straight-line distance to the snapped end point, not a distance along the
		// track.
		return "approaching end -" + (trackList[trackList.Count - 1].endPos - bufferTrackPos.currentPos).magnitude;
	}

	public Vector3 GetBufferPos()
	{
		return bufferTrackPos.currentPos;
	}

	public Vector3 GetBufferRot()
	{
		return bufferTrackPos.currentRot;
	}

	public bool HasBufferPassedEnd()
	{
		return (bufferTrackPos.hasPassedEnd);
	}

	public float GetBufferDistancePastEnd()
	{
		return (bufferTrackPos.hasPassedEnd ? bufferTrackPos.distancePastEnd : 0.0f);
	}

	public void ResetBufferDistance(float d)
	{
		bufferTrackPos.totalDistanceMoved = d;
	}

	// Move buffer to end of existing track
	public void MoveBufferToEndOfTrack()
	{
		TrackListEntry trackListEntry = trackList[trackList.Count-1];

		bufferTrackPos.Reset ();
		// Setting trackSegmentNum to Count puts the position in the past-end state with zero
		// distance past the end.
		bufferTrackPos.trackSegmentNum = trackList.Count;
		bufferTrackPos.currentPos = trackListEntry.endPos;
		bufferTrackPos.currentRot = trackListEntry.endRot;

		setBufferPos();
	}

	// Move buffer backwards, by adding track
	public void MoveBufferBackward(float moveDist)
	{
		MoveTrackPosBackward(ref bufferTrackPos, moveDist);

		// If we're in unused track, remove it
		int limit = trackList.Count - 1;
		// The loop has no lower bound. If every piece is fixed, limit goes below zero and indexing
		// throws.
		while (trackList[limit].isFixed)
			limit--;
		// At most one piece is removed per call, even after a long backward move.
		if (bufferTrackPos.trackSegmentNum < limit)
			RemoveLastTrackInstance();

    // Update position
		setBufferPos();
	}

	// Move buffer forward by removing track
	public float MoveBufferForward(float moveDist, float maxDistPastEnd)
	{
		float distanceMoved = MoveTrackPosForward(ref bufferTrackPos, moveDist, maxDistPastEnd);
		setBufferPos();
		return distanceMoved;
	}

	private void setBufferPos()
	{
		buffer.transform.position = bufferTrackPos.currentPos;
		buffer.transform.eulerAngles = bufferTrackPos.currentRot;
		// The audio listener follows the buffer so that sound is heard from the vehicle.
		Game.GetInstance().audioListener.transform.position = buffer.transform.position;
	}
		
	// Start or stop animation
	public void SetBufferAnimating(bool val)
	{
		Animator animator = buffer.GetComponent<Animator> ();
		if (animator != null) {
			animator.SetBool("moving", val);
		}
	}

	public void ToggleHandcar()
	{
		useHandcar = !useHandcar;
		// The new vehicle copies the old one's transform. Characters and the animator "moving"
		// state are not carried across.
		GameObject newBuffer = Instantiate((useHandcar ? prefab_buffer_handcar : prefab_buffer_train), buffer.transform.position, buffer.transform.rotation);
		newBuffer.transform.SetParent (Game.GetInstance().trackParent, true);
		Destroy (buffer);
		buffer = newBuffer;
	}

	public void SetTrackEndPos()
	{
		if (!bufferTrackPos.hasPassedEnd)
		{
			// Not past end - no track end marker
			if (trackEndQuarter != null)
				trackEndQuarter.SetActive(false);
			if (trackEndHalf != null)
				trackEndHalf.SetActive(false);
		}
		else if (bufferTrackPos.distancePastEnd < 0.5f)
		{
			// Quarter-way past end - show quarter marker
			if (trackEndQuarter != null)
			{
				// Markers sit on the snapped end of the last piece, not at the vehicle.
				trackEndQuarter.transform.position = trackList[trackList.Count - 1].endPos;
				trackEndQuarter.transform.eulerAngles = trackList[trackList.Count - 1].endRot;
				trackEndQuarter.SetActive(true);
			}
			if (trackEndHalf != null)
				trackEndHalf.SetActive(false);
		}
		else
		{
			// Half-way past end - show half marker
			if (trackEndQuarter != null)
				trackEndQuarter.SetActive(false);
			if (trackEndHalf != null)
			{
				trackEndHalf.transform.position = trackList[trackList.Count - 1].endPos;
				trackEndHalf.transform.eulerAngles = trackList[trackList.Count - 1].endRot;
				trackEndHalf.SetActive(true);
			}
		}
	}
	//-------------------------------
	// PRIVATE TRACK ITEM LIST
	//-------------------------------

	// Entry for track ist
	private struct TrackListEntry
	{
		public TrackLocators trackLocators;					// For this track bit, cached locators so we can get at the waypoints
		public Vector3 endPos;									// Snapped-to-grid position of the end of the track
		public Vector3 endRot;									//   ...and rotation
    /// <summary>
    /// RemoveLastTrackInstance and MoveBufferBackward step over fixed entries.
    /// </summary>
    public bool isFixed;                    // Is this a fixed track piece (a story or a bonus) - skip past if true.
  }

  //--------------------------------------------------------------------------
  // PUBLIC FUNCTIONS ADDING/REMOVING TRACK FROM STACK
  //--------------------------------------------------------------------------
  // Either build track on buffer train, or remove track on beind buffer.
  // For building track, it will catch up with the buffer train and adjust the track forward and so on.

  // Try to add track, returns false if this would occupy the same space as an existing track
  public bool TryToAddTrack(GameObject prefab)
  {
    // Add regardless
    AddTrackPrefab(prefab);

    // Get position of newly-added prefab's start
    Vector3 highlightPos;
    float highlightRot;
    GetTrackEndPositionAndRotation(out highlightPos, out highlightRot);

    // If this new track start coincides with an existing track start, remove it and return false
    if (DoesAnyTrackStartAtPosition(highlightPos))
    {
      RemoveLastTrackInstance ();
      return (false);
    }

    // Reposition buffer if we've caught up with the track end
		RepositionTrackPosIfPastTrackEnd (ref bufferTrackPos);

    // Success
    return (true);
  }

	// Add a track GameObject to the stack, with position based on the current track end
	public void AddTrackPrefab(GameObject prefab)
	{
		// Instantiate the track piece and update track position
    GameObject newInstance = Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity);
    newInstance.transform.parent = Game.GetInstance().trackParent;
		if (trackList.Count > 0)
		{
			TrackListEntry lastTrackListEntry = trackList[trackList.Count-1];
			// The piece is placed at the previous entry's snapped end, so rounding does not build
			// up from piece to piece.
			newInstance.transform.position = lastTrackListEntry.endPos;
			newInstance.transform.eulerAngles = lastTrackListEntry.endRot;
		} 
    else
		{
			newInstance.transform.position = startPos;
		}

		// Initialise our track list entry with locators/waypoints, and position/rotation for the end of this track instance
		TrackListEntry trackListEntry = new TrackListEntry();
		// The prefab must carry a TrackLocators component, or this line throws.
		trackListEntry.trackLocators = newInstance.GetComponent<TrackLocators>();
		Transform end = trackListEntry.trackLocators.pathEnd.transform;
		// Snapping to whole units keeps later pieces and grid lookups aligned. For example, an end
		// at 4.998 becomes 5.
		trackListEntry.endPos = new Vector3(Mathf.Round(end.position.x), Mathf.Round(end.position.y), Mathf.Round(end.position.z));
		trackListEntry.endRot = new Vector3(Mathf.Round(end.eulerAngles.x), Mathf.Round(end.eulerAngles.y), Mathf.Round(end.eulerAngles.z));
    trackListEntry.isFixed = false;
    trackList.Add (trackListEntry);

		// Track track length
		trackLength += trackListEntry.trackLocators.GetTrackLength();
	}

  // Add fixed track
  public void AddFixedTrack(TrackLocators tl)
  {
    TrackListEntry trackListEntry = new TrackListEntry();
    Transform end = tl.pathEnd.transform;
    trackListEntry.trackLocators = tl;
    trackListEntry.endPos = new Vector3(Mathf.Round(end.position.x), Mathf.Round(end.position.y), Mathf.Round(end.position.z));
    trackListEntry.endRot = new Vector3(Mathf.Round(end.eulerAngles.x), Mathf.Round(end.eulerAngles.y), Mathf.Round(end.eulerAngles.z));
    trackListEntry.isFixed = true;
    trackList.Add (trackListEntry);
    // The fixed piece keeps its own transform. Only its end is snapped for the next piece to
    // attach to.
    trackLength += trackListEntry.trackLocators.GetTrackLength();
  }

  // Remove track before Z
  public void RemoveTrackBeforeZ(float beforeZ)
  {
    // Entries stay in the list with null locators, so segment indices remain valid. The loop stops
    // at the first surviving piece whose end is at or beyond beforeZ.
    for (int i = 0; i < trackList.Count; i++)
    {
      TrackListEntry trackListEntry = trackList[i];
      if (trackListEntry.trackLocators != null)
      {
        // Comparing only Z assumes pieces before the vehicle lie at lower Z.
        if (trackListEntry.endPos.z < beforeZ)
        {
          Destroy (trackListEntry.trackLocators.gameObject);
          trackListEntry.trackLocators = null;
          trackList[i] = trackListEntry;
        }
        else
        {
          break;
        }
      }
    }
  }

  public void RemoveLastTrackInstance()
  {
    TrackListEntry trackListEntry = trackList[trackList.Count-1];

    // Destroy track locator GameObject
    while (trackListEntry.isFixed)
    {
      trackLength -= trackListEntry.trackLocators.GetTrackLength();
      trackListEntry.trackLocators = null;
      trackList.RemoveAt(trackList.Count-1);
      // If the list runs out while skipping fixed entries, this throws.
      trackListEntry = trackList[trackList.Count-1];
    }
    trackLength -= trackListEntry.trackLocators.GetTrackLength();
    // The length is subtracted before the entry is cleared, because GetTrackLength needs the live
    // locators.
    DestroyObject(trackListEntry.trackLocators.gameObject); 
		trackListEntry.trackLocators = null;
		trackList.RemoveAt(trackList.Count-1);
  }

	//--------------------------------------------------------------------------
	// TRACK STACKING FUNCTIONS
	//--------------------------------------------------------------------------
	// This section deals with positioning points along the track, either moving forwards or backwards, including updating them
	// If they've moved beyond the available pieces. It deals with track segments with multiple or single waypoints.

	// Move track position forwards by distance moveDist (add track). Return the actual distance (which will match unless we've reached the end of track, but goes on to maxDistancePastEnd).
	public float MoveTrackPosForward(ref TrackPos trackPos, float moveDist, float maxDistPastEnd)
	{
    float distanceMoved = 0.0f;

    // Keep going while we've still got distance to travel
    while (moveDist > 0.0f)
    {
      // If we've gone past the end of our track segment, use Z as the distance along track for any subsequent built track segment, and finish
      if (trackPos.trackSegmentNum >= trackList.Count)
      {
        // With maxDistPastEnd of zero or less, the position stays at the end and the leftover
        // distance is not counted.
        if (maxDistPastEnd > 0.0f)
        {
          // The run past the end is capped at maxDistPastEnd in total. For example, with a cap of
          // 2, already 1.5 past, and a move of 1, only 0.5 is moved.
          float actualTravelDist = Mathf.Min(moveDist, maxDistPastEnd - trackPos.distancePastEnd);
          trackPos.distancePastEnd += actualTravelDist;
          trackPos.hasPassedEnd = true;
          TrackLocators endTrackLocators = trackList[trackList.Count - 1].trackLocators;
          // Past the end, the position extends in a straight line along pathEnd's forward
          // direction, using the unsnapped end transform.
          trackPos.currentPos = endTrackLocators.pathEnd.transform.position + (trackPos.distancePastEnd * endTrackLocators.pathEnd.transform.forward);
          trackPos.currentRot = endTrackLocators.pathEnd.transform.eulerAngles;
          distanceMoved += actualTravelDist;
        }
        trackPos.totalDistanceMoved += distanceMoved;
        return (distanceMoved);
      }

		// Otherwise we're still within track segments. Get handle the track waypoints, and structure for our current position
		trackPos.hasPassedEnd = false;
		trackPos.distancePastEnd = 0.0f;
		TrackListEntry trackListEntry = trackList[trackPos.trackSegmentNum];
		TrackLocators trackLocators = trackListEntry.trackLocators;
			
		Transform[] waypoints = trackLocators.waypoints;
		int numWaypoints = waypoints.Length;	
			
		// Keep going while we've still got distance to travel,
		while (moveDist > 0.0f && trackPos.trackSectionIndex < numWaypoints-1)
		{
			// How far to next waypoint
			Vector3 offsetTrack = waypoints[trackPos.trackSectionIndex+1].position - waypoints[trackPos.trackSectionIndex].position;
			float distance = offsetTrack.magnitude;
				
			// Distance to next waypoint
			float distanceToNext = distance * (1.0f - trackPos.trackSectionFrac);

			// If we're gaing to move beyond the next way point, move to that it and the subsequent track segment, just accumulating our distance travelled
			// Leave position and remaining distance moveDist unchanged, in case we go past the end
			if (moveDist > distanceToNext)
			{
				trackPos.trackSectionIndex++;
				trackPos.trackSectionFrac = 0.0f;
				distanceMoved += distanceToNext;
				moveDist -= distanceToNext;
				trackPos.currentPos = waypoints[trackPos.trackSectionIndex].position;
				trackPos.currentRot = waypoints[trackPos.trackSectionIndex].eulerAngles;
			}

			// Else we're updating frac distance. Finish when moveDist = 0
			else
			{
				// The fraction is relative to this section's length. For example, moving 0.25
				// along a 1-unit section from frac 0.5 gives frac 0.75.
				trackPos.trackSectionFrac += moveDist / distance;
				distanceMoved += moveDist;
				moveDist = 0.0f;
				trackPos.currentPos = Vector3.Lerp(waypoints[trackPos.trackSectionIndex].position, waypoints[trackPos.trackSectionIndex+1].position, trackPos.trackSectionFrac);
				Vector3 newRot = waypoints[trackPos.trackSectionIndex].eulerAngles;
				float deltaYrot = waypoints[trackPos.trackSectionIndex + 1].eulerAngles.y - waypoints[trackPos.trackSectionIndex].eulerAngles.y;
				// The turn is wrapped into -180 to 180 so that a turn from 350 to 10 degrees goes
				// through +20, not -340.
				if (deltaYrot > 180.0f)
					deltaYrot -= 360.0f;
				if (deltaYrot < -180.0f)
					deltaYrot += 360.0f;
				newRot.y += deltaYrot * trackPos.trackSectionFrac;
				trackPos.currentRot = newRot;
			}
		}

		// Reached the end of this track segment, step over to the next one as appropriate, and just continue the moveDist > 0 loop
		if (moveDist > 0.0f)
		{
			trackPos.trackSegmentNum++;
			trackPos.trackSectionIndex = 0;
			trackPos.trackSectionFrac = 0.0f;
		}
	}

		// Update our total distance moved and return
    trackPos.totalDistanceMoved += distanceMoved;
    return (distanceMoved);
  }

	// Move track position backwards by distance moveDist (remove track). Return the actual distance (which will be less if we're already at the start of track)
	public float MoveTrackPosBackward(ref TrackPos trackPos, float moveDist)
	{
		float distanceMoved = 0.0f;

    // Keep going while we've still got distance to travel
		while (moveDist > 0.0f)
		{
			// If at start of track, return what we've travelled so far, which might be 0 (which is our total distance travelled too)
			if (trackPos.trackSegmentNum == 0 && trackPos.trackSectionIndex == 0 && trackPos.trackSectionFrac == 0.0f)
    {
			trackPos.totalDistanceMoved -= distanceMoved;
			return (distanceMoved);
			}
	
		// If we've gone past the end, move to the end of the track with 
		if (trackPos.hasPassedEnd)
		{
			// The past-end stretch is consumed first, before moving back along the pieces.
			if (moveDist < trackPos.distancePastEnd)
			{
				trackPos.distancePastEnd -= moveDist;
				distanceMoved += moveDist;
				moveDist = 0.0f;
				TrackLocators trackLocators = trackList[trackList.Count - 1].trackLocators;
				trackPos.currentPos = trackLocators.pathEnd.transform.position + (trackPos.distancePastEnd * trackLocators.pathEnd.transform.forward);
				trackPos.currentRot = trackLocators.pathEnd.transform.eulerAngles;
			}
			else
			{
				moveDist -= trackPos.distancePastEnd;
				distanceMoved += trackPos.distancePastEnd;
				trackPos.distancePastEnd = 0.0f;
				trackPos.hasPassedEnd = false;
			}
		}

		// After leaving the past-end state, trackSegmentNum can still equal Count. In that case
		// the first step-back below moves onto the last piece.
		if (trackPos.trackSegmentNum < trackList.Count)
		{
			// Otherwise we're still within track segments. Get handle the track waypoints, and structure for our current position
			TrackListEntry trackListEntry = trackList[trackPos.trackSegmentNum];
			TrackLocators trackLocators = trackListEntry.trackLocators;
			Transform[] waypoints = trackLocators.waypoints;

			// Keep going while we've still got distance to travel,
			while (moveDist > 0.0f && trackPos.trackSectionIndex >= 0)
			{
				// How far to next waypoint
				Vector3 offsetTrack = waypoints[trackPos.trackSectionIndex+1].position - waypoints[trackPos.trackSectionIndex].position;
				float distance = offsetTrack.magnitude;
					
				// Distance to next waypoint
				float distanceToNext = distance * trackPos.trackSectionFrac;

				// If we're gaing to move beyond the next way point, move to that it and the subsequent track segment, just accumulating our distance travelled
				// Leave position and remaining distance moveDist unchanged, in case we go past the end
				if (moveDist > distanceToNext)
				{
					trackPos.trackSectionIndex--;
					// Frac 1 at the previous index is the same point as frac 0 at the old index.
					trackPos.trackSectionFrac = 1.0f;
					distanceMoved += distanceToNext;
					moveDist -= distanceToNext;
					trackPos.currentPos = waypoints[trackPos.trackSectionIndex+1].position;
					trackPos.currentRot = waypoints[trackPos.trackSectionIndex+1].eulerAngles;
				}

				// Else we're updating frac distance. Finish when moveDist = 0
				else
				{
					trackPos.trackSectionFrac -= moveDist / distance;
					distanceMoved += moveDist;
					moveDist = 0.0f;
					trackPos.currentPos = Vector3.Lerp(waypoints[trackPos.trackSectionIndex].position, waypoints[trackPos.trackSectionIndex+1].position, trackPos.trackSectionFrac);
					// As in the forward move, the turn is blended by frac along the shorter way.
					Vector3 newRot = waypoints[trackPos.trackSectionIndex].eulerAngles;
					newRot.y += Mathf.DeltaAngle(newRot.y, waypoints[trackPos.trackSectionIndex+1].eulerAngles.y) * trackPos.trackSectionFrac;
					trackPos.currentRot = newRot;
				}
			}
		}

		// Reached the start of this track segment, step back to the next one as appropriate, and just continue the moveDist > 0 loop
		if (moveDist > 0.0f)
		{
			trackPos.trackSegmentNum--;
			if (trackPos.trackSegmentNum >= 0)
			{
				// Move to the section just before the end of the track
				trackPos.trackSectionIndex = trackList[trackPos.trackSegmentNum].trackLocators.waypoints.Length - 2;
				trackPos.trackSectionFrac = 1.0f;
			}
			else
			{
				// At start of track - position 0 and just finish/return (should have been picked up on next while() loop anyway)
				trackPos.trackSegmentNum = 0;
				trackPos.trackSectionIndex = 0;
				trackPos.trackSectionFrac = 0.0f;
			}
		}
	}	

    // Update our total distance moved and return
		trackPos.totalDistanceMoved -= distanceMoved;
    return (distanceMoved);
  }

	// Move a track position forward if it's reached the end of the track
	public void RepositionTrackPosIfPastTrackEnd(ref TrackPos trackPos)
	{
		// If we've got to the end of the track (off the end of track built) or gone past the end, calculate how far we've moved
		// Move the buffer position back so it's at the end of the track again, then move it forward again (avoid the beyond end distance limit this time).
		// We only spawn Z equivalent track coords when we're placing track NOT when the train is moving beyond the track list
		if (trackPos.trackSegmentNum < trackList.Count && trackPos.hasPassedEnd)
		{
			float bufferDistPastEnd = trackPos.distancePastEnd;
			// The past-end distance is taken out of the total and then re-added as real travel
			// along the new track, so the total does not count it twice.
			trackPos.totalDistanceMoved -= trackPos.distancePastEnd;
			trackPos.distancePastEnd = 0.0f;
			trackPos.hasPassedEnd = false;
			// Passing the same distance as the cap means the replay is never shortened by the cap.
			float dontLimitBufferDistPastEnd = bufferDistPastEnd;
			// If the new piece is shorter than the distance, the position spills past its end
			// again.
			MoveTrackPosForward(ref trackPos, bufferDistPastEnd, dontLimitBufferDistPastEnd);
		}
	}

  //---------------------------------
  // Data
  //---------------------------------

  // Track data and position
  private Vector3 startPos;                             // Start of the track, Z = GetStartZ
  private List<TrackListEntry> trackList;               // List of track segments used

  // Track Position
  private GameObject buffer;                            // Buffer GameObject, train or handcar
  private TrackPos	bufferTrackPos;							// Track Position of the buffer train

  // Track ends
  private GameObject trackEndQuarter;                   // Track end for quarter-way past end piece
  private GameObject trackEndHalf;                      // Track end for half-way past end piece
  public bool useHandcar = true;                       // Use handcar or train?

  //-------------

  // Properties
  public float trackLength { get; private set; }            // Track length

  // Functions
  private void Start ()
  {
    // Init
    trackList = new List<TrackListEntry> (100);
    trackLength = 0.0f;
    buffer = null;
  }
}
