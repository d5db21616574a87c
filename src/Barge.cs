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
		int andIncrementNumBarges = Game.GetInstance().GetAndIncrementNumBarges();
		if (andIncrementNumBarges == 0)
		{
			this.targetX = 0;
			this.targetSpeed = this.maxSpeed;
			this.showTargetMarker = true;
		}
		else if (andIncrementNumBarges == 1)
		{
			this.targetX = Mathf.RoundToInt((float)(UnityEngine.Random.Range(-2, 2) * 2));
			this.targetSpeed = UnityEngine.Random.Range((this.minSpeed + this.maxSpeed) / 2f, this.maxSpeed);
			this.showTargetMarker = true;
		}
		else
		{
			this.targetX = Mathf.RoundToInt((float)(UnityEngine.Random.Range(-3, 2) * 2));
			this.targetSpeed = UnityEngine.Random.Range(this.minSpeed, this.maxSpeed);
			this.showTargetMarker = (andIncrementNumBarges < 3);
		}
		this.targetMarker.SetActive(false);
	}

	private void Update()
	{
		if (!this.started && Game.GetInstance().trackList.GetTrackEndZ() >= base.transform.position.z - this.triggerDistanceZ)
		{
			if (this.targetMarker != null && this.showTargetMarker)
			{
				Vector3 position = this.targetMarker.transform.position;
				position.x = (float)this.targetX;
				this.targetMarker.transform.position = position;
				this.targetMarker.SetActive(true);
			}
			this.started = true;
		}
		if (this.started)
		{
			Vector3 position2 = base.transform.position;
			if (position2.x != (float)this.targetX)
			{
				float num = Mathf.Abs(position2.x - (float)this.targetX);
				position2.x = Mathf.SmoothDamp(position2.x, (float)this.targetX, ref this.currentSpeed, 0.5f, this.targetSpeed);
				base.transform.position = position2;
				float num2 = Mathf.Abs(position2.x - (float)this.targetX);
				if (num > this.soundTriggerDistanceX && num2 <= this.soundTriggerDistanceX && this.arriveSound != null)
				{
					base.GetComponent<AudioSource>().PlayOneShot(this.arriveSound);
				}
				if (num > this.animTriggerDistanceX && num2 <= this.animTriggerDistanceX)
				{
					if (this.gateOpenSound != null)
					{
						base.GetComponent<AudioSource>().PlayOneShot(this.gateOpenSound);
					}
					base.GetComponent<Animator>().SetBool("open", true);
				}
				if (num > this.crossableDistanceX && num2 <= this.crossableDistanceX)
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
