/*
 * Plays one clip per PlaySound call, chosen either in order or at random. Output goes through the
 * assigned source, this object's AudioSource, or the game's UI source, in that order of
 * preference.
 */
using System;
using UnityEngine;
public class AnimSounds : MonoBehaviour
{
	public enum e_method
	{
		Sequential,
		Random
	}

	public AnimSounds.e_method method;

	public AudioClip[] clips;

	public AudioSource audioSource;

	public bool stopBeforeEverySound;

	private int lastClipNum;

	private void Start()
	{
		// Starting at -1 makes the first sequential pick clip 0.
		this.lastClipNum = -1;
		if (this.audioSource == null)
		{
			this.audioSource = base.GetComponent<AudioSource>();
		}
		if (this.audioSource == null)
		{
			this.audioSource = Game.GetInstance().uiAudioSource;
		}
	}

	private void PlaySound()
	{
		if (this.clips.Length <= 0 || this.audioSource == null)
		{
			return;
		}
		int clipNum = 0;
		switch (this.method)
		{
		case AnimSounds.e_method.Sequential:
			clipNum = (this.lastClipNum + 1) % this.clips.Length;
			break;
		case AnimSounds.e_method.Random:
			// Redraws until the pick differs from the last one, so no clip plays twice in a row;
			// with a single clip the loop exits after one draw.
			do
			{
				clipNum = UnityEngine.Random.Range(0, this.clips.Length);
			}
			while (this.clips.Length > 1 && clipNum == this.lastClipNum);
			break;
		}
		if (this.stopBeforeEverySound)
		{
			this.audioSource.Stop();
		}
		this.audioSource.PlayOneShot(this.clips[clipNum]);
		this.lastClipNum = clipNum;
	}
}
