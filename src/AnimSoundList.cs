/*
 * Steps through a fixed list of sounds, one per PlaySound call, wrapping back to the start after
 * the last entry. Each entry can stop the current sound first, and then either loops its clip on
 * the source or plays it once.
 */
using System;
using UnityEngine;
public class AnimSoundList : MonoBehaviour
{
	[Serializable]
	public struct AnimSound
	{
		public bool stopBeforePlaying;

		public AudioClip clip;

		public bool loop;
	}

	public AnimSoundList.AnimSound[] sounds;

	public AudioSource audioSource;

	private int lastSoundNum;

	private void Start()
	{
		// Starting at -1 makes the first call play entry 0. The source falls back from the
		// assigned one to this object's AudioSource, then to the game's UI source.
		this.lastSoundNum = -1;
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
		if (this.sounds.Length <= 0 || this.audioSource == null)
		{
			return;
		}
		int soundNum = (this.lastSoundNum + 1) % this.sounds.Length;
		AnimSoundList.AnimSound animSound = this.sounds[soundNum];
		if (animSound.stopBeforePlaying)
		{
			this.audioSource.Stop();
		}
		if (animSound.clip != null)
		{
			if (animSound.loop)
			{
				this.audioSource.loop = true;
				this.audioSource.clip = animSound.clip;
				this.audioSource.Play();
			}
			else
			{
				this.audioSource.PlayOneShot(animSound.clip);
			}
		}
		// The index advances even when the entry has no clip, so empty entries act as silent steps
		// in the sequence.
		this.lastSoundNum = soundNum;
	}
}
