/*
 * Moves a barge sideways to a target lane once the track comes near, playing sounds and opening
 * its gate as it closes in. When it arrives, it makes the ground walkable at its position. Start
 * picks the lane and speed from the barge's order in the game; Update waits for the track, then
 * eases toward the lane.
 */
using System;
using UnityEngine;
public class Barge : MonoBehaviour
{
	public float triggerDistanceZ = 18f;

	public float soundTriggerDistanceX = 4f;

	public float animTriggerDistanceX = 2f;

	public float crossableDistanceX = 0.1f;

	public GameObject targetMarker;

	public float minSpeed = 3f;

	public float maxSpeed = 7f;

	public AudioClip arriveSound;

	public AudioClip gateOpenSound;

	private bool started;

	private int targetX;

	private float currentSpeed;

	private float targetSpeed;

	private bool showTargetMarker;

	private void Start()
	{
		this.started = false;
		this.currentSpeed = 0f;
		// The first barge goes to x 0 at maxSpeed. The second goes to -4, -2, 0 or 2 (integer
		// Random.Range excludes its maximum) in the faster half of the speed range. Later barges
		// go to -6 through 2 at any speed in range, and only the first three show a marker.
		int bargeNum = Game.GetInstance().GetAndIncrementNumBarges();
		if (bargeNum == 0)
		{
			this.targetX = 0;
			this.targetSpeed = this.maxSpeed;
			this.showTargetMarker = true;
		}
		else if (bargeNum == 1)
		{
			this.targetX = Mathf.RoundToInt(UnityEngine.Random.Range(-2, 2) * 2);
			this.targetSpeed = UnityEngine.Random.Range((this.minSpeed + this.maxSpeed) / 2f, this.maxSpeed);
			this.showTargetMarker = true;
		}
		else
		{
			this.targetX = Mathf.RoundToInt(UnityEngine.Random.Range(-3, 2) * 2);
			this.targetSpeed = UnityEngine.Random.Range(this.minSpeed, this.maxSpeed);
			this.showTargetMarker = (bargeNum < 3);
		}
		this.targetMarker.SetActive(false);
	}

	private void Update()
	{
		// Starts once, when the track's end z comes within triggerDistanceZ of the barge; for
		// example, a barge at z 50 starts when the track ends at 32 or beyond.
		if (!this.started && Game.GetInstance().trackList.GetTrackEndZ() >= base.transform.position.z - this.triggerDistanceZ)
		{
			if (this.targetMarker != null && this.showTargetMarker)
			{
				Vector3 position = this.targetMarker.transform.position;
				position.x = this.targetX;
				this.targetMarker.transform.position = position;
				this.targetMarker.SetActive(true);
			}
			this.started = true;
		}
		if (this.started)
		{
			Vector3 bargePosition = base.transform.position;
			if (bargePosition.x != this.targetX)
			{
				float distanceBefore = Mathf.Abs(bargePosition.x - this.targetX);
				// Uses 0.5 s smoothing capped at targetSpeed, with the velocity carried between
				// frames in currentSpeed.
				bargePosition.x = Mathf.SmoothDamp(bargePosition.x, this.targetX, ref this.currentSpeed, 0.5f, this.targetSpeed);
				base.transform.position = bargePosition;
				float distanceAfter = Mathf.Abs(bargePosition.x - this.targetX);
				// Each effect fires only in the frame the distance crosses its threshold, so each
				// happens once. With the defaults: the sound at 4, the gate at 2, walkable ground
				// and a hidden marker at 0.1.
				if (distanceBefore > this.soundTriggerDistanceX && distanceAfter <= this.soundTriggerDistanceX && this.arriveSound != null)
				{
					base.GetComponent<AudioSource>().PlayOneShot(this.arriveSound);
				}
				if (distanceBefore > this.animTriggerDistanceX && distanceAfter <= this.animTriggerDistanceX)
				{
					if (this.gateOpenSound != null)
					{
						base.GetComponent<AudioSource>().PlayOneShot(this.gateOpenSound);
					}
					base.GetComponent<Animator>().SetBool("open", true);
				}
				if (distanceBefore > this.crossableDistanceX && distanceAfter <= this.crossableDistanceX)
				{
					base.GetComponentInParent<Ground>().MakeGroundWalkableAt(base.transform.position.x, base.transform.position.z);
					if (this.targetMarker != null)
					{
						this.targetMarker.SetActive(false);
					}
				}
			}
		}
	}
}
