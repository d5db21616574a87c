/*
 * Sorts buffer contacts on the train engine into crashes, ignored contacts and blocking contacts,
 * using angles between the flattened forwards and positions of the engine and the buffer. A
 * blocking buffer is kept in a list and counted through AddBufferCollision, and leaving it undoes
 * the count. Contacts with anything other than a buffer are only logged.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainEngine : MonoBehaviour {
    private Collider collider;
    public AudioSource loopingAudioSource;
    public AudioSource oneShotAudioSource;
    /// <summary>
    /// Only holds buffers counted as blocking, so exits from buffers that were not counted change
    /// nothing.
    /// </summary>
    private List<Collider> bufferBlockingColliders;

    void Start() {
        collider = GetComponent<Collider>();
        bufferBlockingColliders = new List<Collider>(3);
    }

    // Detect collisions
    void OnTriggerEnter(Collider other) {
        int myLayer = this.gameObject.layer;
        int otherLayer = other.gameObject.layer;
        if (otherLayer == LayerMask.NameToLayer("Buffer")) {
            /* CHECK IF TRIGGER IS IN FRONT */
            Vector3 direction = this.gameObject.transform.forward;
            Vector3 posMe = collider.bounds.center;
            Vector2 posMeFlat = new Vector2(posMe.x, posMe.z);
            Vector2 directionFlat = new Vector2(direction.x, direction.z);
            Collider otherCollider = other.GetComponent<Collider>();
            Transform otherTransform = other.gameObject.transform;
            Vector3 otherDirection = otherTransform.forward;
            Vector3 posOther = otherCollider.bounds.center;
            Vector2 posOtherFlat = new Vector2(posOther.x, posOther.z);
            Vector2 otherDirectionFlat = new Vector2(otherDirection.x, otherDirection.z);
            Vector2 diff = posOtherFlat - posMeFlat;
            // Angle between the buffer's forward and the direction from the buffer back to the
            // engine.
            float angBufferOtherToCar = Mathf.Abs(Vector2.Angle(otherDirectionFlat, -diff));
            float angCarOtherToBuffer = Mathf.Abs(Vector2.Angle(directionFlat, diff));
            float angCarBufferForwards = Mathf.Abs(Vector2.Angle(directionFlat, otherDirectionFlat));
            // Checked first: with the engine facing (1,0), a buffer 5 units ahead also facing
            // (1,0) gives 180 degrees here, which exceeds 150 and reports a crash.
            bool entryFromFront = (angBufferOtherToCar > 150.0f);
            bool bufferInFront = (angCarBufferForwards > 120);
            // Reached only when the forwards are at most 120 degrees apart; true when the buffer
            // sits more nearly along the engine's forward than the engine sits along the buffer's
            // forward.
            bool carInFrontOfBuffer = (angCarOtherToBuffer < angBufferOtherToCar);
            if (entryFromFront) {
                Game.GetInstance().OnTrainCollision(this);
            }
            else if (bufferInFront) { // If not parallel enough, then probably not meant to resist
            }
            else if (carInFrontOfBuffer) {
                Game.GetInstance().OnTrainCollision(this);
            }
            else {
                // Every other case counts as a buffer holding the train back.
                bufferBlockingColliders.Add(other);
                Game.GetInstance().AddBufferCollision();
            }
          } else {
              Debug.Log("Some other thing collided with the train engine - this shouldn't happen");
          }
    }
    void OnTriggerExit(Collider other) {
        int myLayer = this.gameObject.layer;
        int otherLayer = other.gameObject.layer;
        if (otherLayer == LayerMask.NameToLayer("Buffer")) {
            if (bufferBlockingColliders.Remove(other)) {
                Game.GetInstance().RemoveBufferCollision();
            }
        }
        else {
            Debug.Log("Something else no longer hitting train");
        }
    }
}
