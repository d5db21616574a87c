using UnityEngine;

public class AmbienceManager : MonoBehaviour
{
    public float fadeTime = 1.0f;

    private AudioSource source;
    private float oldVolume;
    private float targetVolume;
    //Clock for tracking fade time
    private float timeSinceVolumeSet;

    // Use this for initialization
    void Start()
    {
        source = GetComponent<AudioSource>();
        source.clip = null;
        oldVolume = 0;
        targetVolume = 0;
        timeSinceVolumeSet = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // The fade only runs for fadeTime seconds after a volume change and only while a clip is
        // assigned.
        if (timeSinceVolumeSet <= fadeTime && source.clip != null)
        {
            //In fade state - set volume accordingly
            float gain = CLutil.MapRange_clamp(timeSinceVolumeSet, 0, fadeTime, oldVolume, targetVolume);
            source.volume = gain;
            // Once a fade-out reaches silence the clip is released, which also ends further fade
            // updates.
            if (targetVolume == 0 && gain == 0)
            {
                source.Stop();
                source.clip = null;
            }
        }

        //update clock; it stops once on fadeTime, so the fade's last frame applies the final gain
        float delta = GameManager.GetInstance().GetUIDeltaTime();
        timeSinceVolumeSet = timeSinceVolumeSet < fadeTime ? Mathf.Min(timeSinceVolumeSet + delta, fadeTime) : timeSinceVolumeSet + delta;
    }

    public AudioClip GetClip()
    {
        return source.clip;
    }

    //Hotswap in new ambient audio between levels (Gameobject can remain alive).
    //No transition when already at target volume of 0; smooth transition otherwise
    public void StartAmbience(AudioClip clip)
    {
        // Asking for the clip already playing leaves it and its volume untouched.
        if (source.clip != clip) //If not already playing
        {
            if (source.clip != null)
            {
                source.Stop();
            }
            source.clip = clip;
            source.volume = 0;
            source.Play();
            oldVolume = 0;
            targetVolume = 1.0f;
            timeSinceVolumeSet = 0;
        }
    }

    public void StopAmbience()
    {
        // With no clip there is nothing to fade, so the call does nothing; the fade always starts
        // from full volume.
        if (source.clip != null)
        {
            oldVolume = 1.0f;
            targetVolume = 0;
            timeSinceVolumeSet = 0;
        }
    }

}
