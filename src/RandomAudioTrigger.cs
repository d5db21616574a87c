/*
 * Plays a random clip from audioClips on the required AudioSource when a collider enters the
 * sphere trigger, or only on the first entry if onceOnly is set.
 */
using UnityEngine;

[RequireComponent( typeof( SphereCollider ) )]
[RequireComponent( typeof( AudioSource ) )]
public class RandomAudioTrigger : MonoBehaviour
{
	public AudioClip[] audioClips;
	public bool onceOnly;
	public bool stopBeforeEverySound;

	/// <summary>
	/// Set on every play, but read only when onceOnly is on.
	/// </summary>
	bool triggered;

	void OnTriggerEnter( Collider other )
	{
		if( !onceOnly || !triggered )
		{
			AudioSource audio = GetComponent<AudioSource>();
			
			if( stopBeforeEverySound )
				audio.Stop();

			audio.clip = audioClips[ Random.Range( 0, audioClips.Length ) ];
			audio.Play();
			
			triggered = true;
		}
	}
}
