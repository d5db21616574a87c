/*
 * Drives a snowplough along negative z toward a target. Its speed eases up to a random value, then
 * down to zero once it stops. Each frame it checks the track list just ahead of its front, and a
 * track end found there pulls the target onto the front cell, which halts it. Positions snap to a
 * grid of even coordinates. A list of disabled cells is compared each frame, so cells under the
 * body stay unwalkable and cells it leaves become walkable again.
 */
using UnityEngine;
using System.Collections.Generic;

public class Snowplough : MonoBehaviour
{
	struct gridPos
	{
		public float x;
		public float z;
		
		public gridPos(float _x, float _z)
		{
			x = _x;
			z = _z;
		}
	}
	
	[Header("Target / Speed / Size")]
	public Transform target;

	[Range(0.25f, 4f)]
	public float minSpeed = 1f, maxSpeed = 2f;

	public float length = 2.2f;

	[Header("Audio")]
	public AudioClip stopSound;

	Ground ground;

	AudioSource audioSource;
	Vector3 startPos, targetPos, dir;

	float currentSpeed, targetSpeed, currentAcceleration;
	List<gridPos> disabledCells;

	void Start()
	{
		// Searches this object, then each parent in turn, for the first Ground component.
		for( Transform t = transform; t != null && ground == null; t = t.parent )
			ground = t.gameObject.GetComponent<Ground>();

		if( ground == null )
			Debug.LogError( name + " has no Ground parent" );

		audioSource = GetComponent<AudioSource>();
		if( audioSource == null )
			Debug.LogError( name + " has no Audio Source" );

		startPos = transform.position;
		if( target )
			targetPos = target.transform.position;
		else
			Debug.LogError( name + " has no target" );

		dir = ( targetPos - startPos ).normalized;
		// The exact comparison means the target must lie straight down negative z from the start,
		// with equal x and y.
		if( dir.x != 0f || dir.y != 0f || dir.z != -1f )
			Debug.LogError( name + " dir must be vertical" );

		currentSpeed = 0f;
		targetSpeed = Random.Range( minSpeed, maxSpeed );
		currentAcceleration = 0f;

		disabledCells = new List<gridPos>( 3 );
	}
	
	/// <summary>
	/// Rounds to the nearest integer, then clears the lowest bit, giving the even number at or
	/// below it. So 5.4 gives 4, 6.6 gives 6, and -3 gives -4 because the shift rounds toward
	/// negative infinity.
	/// </summary>
	void round( ref float x, ref float z )
	{
		x = ( Mathf.RoundToInt( x ) >> 1 ) << 1;
		z = ( Mathf.RoundToInt( z ) >> 1 ) << 1;
	}

	void stop()
	{
		// Once targetSpeed is zero, later calls return early, so the stop sound plays a single
		// time.
		if( targetSpeed == 0f )
			return;

		targetSpeed = 0f;
		if( audioSource != null && stopSound != null )
		{
			audioSource.Stop(); // Stop self rev
			audioSource.PlayOneShot( stopSound );
		}
	}

	void Update()
	{
		TrackList trackList = Game.GetInstance().trackList;

		// Check if front of snowplough is currently touching an intersection 
		// / flex track branch or train, and snap the target position to it
		Vector3 pos = transform.position;
		float x = pos.x, z = pos.z - 0.5f;
		round( ref x, ref z );

		// Checks the positions one and three units ahead on either side, and two and four units
		// straight ahead, of the front cell.
		if( trackList.DoesAnyTrackStartOrEndAtPosition( new Vector3( x - 1f, 0f, z - 1f ) ) ||
			trackList.DoesAnyTrackStartOrEndAtPosition( new Vector3( x + 1f, 0f, z - 1f ) ) ||
			trackList.DoesAnyTrackStartOrEndAtPosition( new Vector3( x - 1f, 0f, z - 3f ) ) ||
			trackList.DoesAnyTrackStartOrEndAtPosition( new Vector3( x + 1f, 0f, z - 3f ) ) ||
			trackList.DoesAnyTrackStartOrEndAtPosition( new Vector3( x, 0f, z - 2f ) ) ||
			trackList.DoesAnyTrackStartOrEndAtPosition( new Vector3( x, 0f, z - 4f ) ) )
		{
			targetPos.x = x;
			targetPos.z = z;
		}
		// ---

		currentSpeed = Mathf.SmoothDamp( currentSpeed, targetSpeed, ref currentAcceleration, 1f );

		// The SmoothDamp above uses a one-second smoothing time, so a stop is a deceleration
		// rather than an instant halt.
		pos += dir * currentSpeed * GameManager.GetInstance().GetGameDeltaTime();
		// Never moves past the target along z.
		if( pos.z < targetPos.z )
			pos.z = targetPos.z;

		transform.position = pos;

		if( ( targetPos - pos ).magnitude < 2f )
			stop();


		// Midsection
		List<gridPos> cellsToDisable = new List<gridPos>( 3 );

		if( ground != null )
		{
			// Example: length 2.2 at z 10.2 covers z 9.7 and 11.7, which snap to cells 10 and 12.
			// The end cell at 11.9 also snaps to 12 and is skipped as a duplicate.
			for( float offset = 0f; offset < length; offset += 2f )
			{
				x = pos.x;
				z = pos.z + offset - 0.5f;
				round( ref x, ref z );

				gridPos gp = new gridPos( x, z );
				if( !cellsToDisable.Contains( gp ) )
					cellsToDisable.Add( gp );
			}

			// Snowplough length might not be a multiple of 2
			x = pos.x;
			z = pos.z + length - 0.5f;
			round( ref x, ref z );

			gridPos lastCell = new gridPos( x, z );
			if( !cellsToDisable.Contains( lastCell ) )
				cellsToDisable.Add( lastCell );
		}

		// ---

		List<gridPos> cellsToEnable = new List<gridPos>( 3 );
		// Cells to re-enable are chosen before new ones are disabled, and a cell still under the
		// plough is never among them.
		foreach( gridPos gp in disabledCells )
			if( !cellsToDisable.Contains( gp ) )
				cellsToEnable.Add( gp );

		foreach( gridPos gp in cellsToDisable )
		{
			if( !disabledCells.Contains( gp ) )
			{
				disabledCells.Add( gp );
				ground.MakeGroundUnwalkableAt( gp.x, gp.z );
			}
		}

		foreach( gridPos gp in cellsToEnable )
		{
			disabledCells.Remove( gp );
			ground.MakeGroundWalkableAt( gp.x, gp.z );
		}
	}
}
