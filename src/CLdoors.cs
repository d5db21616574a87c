/*
 * Adds this door to the GameManager's triggerable list as Doors while enabled and removes it when
 * disabled; both steps are skipped if no GameManager exists. Open sets the animator's "open" flag
 * and plays the sound. Opened makes the ground walkable at the door's x and z position through the
 * Ground on this object or a parent.
 */
using UnityEngine;

public class CLdoors : MonoBehaviour
{
    void OnEnable()
    {
        GameManager gameManager = GameManager.GetInstance();
        if ( gameManager != null )
        {
            gameManager.GetComponent<CLtriggerableList>().Add( gameObject, CLtriggerableList.e_type.Doors );
        }
    }
    void OnDisable()
    {
        GameManager gameManager = GameManager.GetInstance();
        if ( gameManager != null )
        {
            gameManager.GetComponent<CLtriggerableList>().Remove( gameObject );
        }
    }

    public void Open()
    {
        GetComponent<Animator>().SetBool( "open", true );
        GetComponent<AudioSource>().Play();
    }

    void Opened()
    {
        GetComponentInParent<Ground>().MakeGroundWalkableAt( transform.position.x, transform.position.z );
    }
}
