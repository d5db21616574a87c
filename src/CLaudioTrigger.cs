/*
 * Plays the assigned clip once each time any collider enters this object's sphere trigger.
 */
using UnityEngine;
using UnityEngine.Audio;


[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(AudioSource))]
public class CLaudioTrigger : MonoBehaviour
{
    public AudioClip audioClip;

    void OnTriggerEnter( Collider other )
    {
        GetComponent<AudioSource>().PlayOneShot( audioClip );
    }
}
