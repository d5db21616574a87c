/*
 * Plays a random clip whenever the animated child turns from falling or resting to rising, at most
 * once per second of UI time.
 */
using System;
using UnityEngine;
[RequireComponent(typeof(AudioSource))]
public class BalloonSoundTrigger : MonoBehaviour
{
	private float lastDeltaY;

	private float lastY;

	private float timeSinceLastSound;

	public Transform animatedChild;

	public AudioClip[] sounds;

	private void Start()
	{
		this.lastDeltaY = 0f;
		this.lastY = this.animatedChild.position.y;
		this.timeSinceLastSound = 0f;
	}

	private void Update()
	{
		float y = this.animatedChild.position.y;
		float deltaY = y - this.lastY;
		this.timeSinceLastSound += GameManager.GetInstance().GetUIDeltaTime();
		// A turn means the previous frame's change was zero or negative and this frame's is
		// positive. For example, y going 1.0, 0.9, 0.95 fires on the third frame if a second has
		// passed since the last sound.
		if (this.lastDeltaY <= 0f && deltaY > 0f && this.timeSinceLastSound >= 1f && this.sounds.Length > 0)
		{
			base.GetComponent<AudioSource>().PlayOneShot(this.sounds[UnityEngine.Random.Range(0, this.sounds.Length)]);
			this.timeSinceLastSound = 0f;
		}
		this.lastY = y;
		this.lastDeltaY = deltaY;
	}
}
