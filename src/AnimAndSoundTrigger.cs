/*
 * Plays an Animator transition and a random sound when something enters the trigger collider. It
 * acts only while the Animator's integer "state" is 0, and setting it to 1 keeps later entries
 * silent until the state returns to 0.
 */
using System;
using UnityEngine;
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Animator))]
public class AnimAndSoundTrigger : MonoBehaviour
{
	public AudioClip[] randomSounds;

	private AudioSource audioSource;

	private void Start()
	{
		this.audioSource = base.GetComponent<AudioSource>();
	}

	private void OnTriggerEnter()
	{
		Animator animator = base.GetComponent<Animator>();
		if (animator.GetInteger("state") == 0)
		{
			animator.SetInteger("state", 1);
			this.PlayRandomSound();
		}
	}

	private void PlayRandomSound()
	{
		if (this.randomSounds.Length > 0 && this.audioSource != null)
		{
			// Integer Random.Range excludes its maximum, so any index from 0 to Length-1 can be
			// chosen.
			this.audioSource.PlayOneShot(this.randomSounds[UnityEngine.Random.Range(0, this.randomSounds.Length)]);
		}
	}
}
