/*
 * Turns trigger contacts on a carriage into game events, chosen by the carriage object's own
 * layer. On the TrainCarriage layer, an engine contact may report a train collision, and a roughly
 * parallel buffer contact is counted as blocking until it ends. On the TrainLookahead layer,
 * entering and leaving a trigger are passed to the Train on the GameManager. Start must run before
 * any trigger event, because both handlers use the collider and list it creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainCarriage : MonoBehaviour {
    private Collider collider;
    /// <summary>
    /// Holds the buffer colliders counted by AddBufferCollision, so that leaving one only calls
    /// RemoveBufferCollision if entering it had been counted.
    /// </summary>
    private List<Collider> bufferBlockingColliders;

    void Start() {
        collider = GetComponent<Collider>();
        // The 3 is only a starting capacity; the list grows if more buffers overlap.
        bufferBlockingColliders = new List<Collider>(3);
    }

    // Detect collisions
    void OnTriggerEnter(Collider other) {
        int myLayer = this.gameObject.layer;
        int otherLayer = other.gameObject.layer;
        if (myLayer == LayerMask.NameToLayer("TrainCarriage")) {
            if (otherLayer == LayerMask.NameToLayer("TrainEngine")) {
                /* CHECK IF TRIGGER IS IN FRONT */
                Vector3 direction = this.gameObject.transform.forward;
                Vector3 posMe = collider.bounds.center;
                // Heights are dropped so that all angles below are measured in the horizontal XZ
                // plane.
                Vector2 posMeFlat = new Vector2(posMe.x, posMe.z);
                Vector2 directionFlat = new Vector2(direction.x, direction.z);
                Collider otherCollider = other.GetComponent<Collider>();
                Transform otherTransform = other.gameObject.transform;
                Vector3 otherDirection = otherTransform.forward;
                Vector3 posOther = otherCollider.bounds.center;
                Vector2 posOtherFlat = new Vector2(posOther.x, posOther.z);
                Vector2 otherDirectionFlat = new Vector2(otherDirection.x, otherDirection.z);
                Vector2 diff = posOtherFlat - posMeFlat;
                // Angle between the carriage's forward and the direction to the engine;
                // Vector2.Angle gives 0 to 180 degrees.
                float angCarToOther = Mathf.Abs(Vector2.Angle(directionFlat, diff));
                float angOtherToCar = Mathf.Abs(Vector2.Angle(otherDirectionFlat, -diff));
                // Both angles must be under 20 degrees: for example, an engine straight ahead
                // along the carriage's forward and facing straight back at it gives 0 and 0, so no
                // collision is reported.
                if ((angOtherToCar < 20) && (angCarToOther < 20)) {
                    // Misalignment is not significant enough to cause a collision
                } else {
                    Game.GetInstance().OnTrainCollision(this);
                }
            }
            else if (otherLayer == LayerMask.NameToLayer("Buffer")) {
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
                float angCarToOther = Mathf.Abs(Vector2.Angle(directionFlat, diff));
                float angOtherToCar = Mathf.Abs(Vector2.Angle(otherDirectionFlat, -diff));
                float angCarToOtherFWD = Mathf.Abs(Vector2.Angle(otherDirectionFlat, directionFlat));
                // Forwards more than 120 degrees apart are not counted: a carriage facing (1,0)
                // and a buffer facing (-1,0) are 180 degrees apart, so the method returns here.
                if ((angCarToOtherFWD > 120)) { // If not parallel enough, then probably not meant to resist
                    return;
                }
                bufferBlockingColliders.Add(other);
                Game.GetInstance().AddBufferCollision();
            }
        }
        else if (myLayer == LayerMask.NameToLayer("TrainLookahead")) {
            // Runs for any layer of the other collider when this object is on the TrainLookahead
            // layer.
            GameManager.GetInstance().GetComponent<Train>().OnLookaheadCollisionStart();
        }
    }

    void OnTriggerExit(Collider other) {
        int myLayer = this.gameObject.layer;
        int otherLayer = other.gameObject.layer;
        if (myLayer == LayerMask.NameToLayer("TrainCarriage")) {
            if(otherLayer == LayerMask.NameToLayer("Buffer")) {
                // Remove returns false for a buffer that was skipped on entry, which keeps every
                // RemoveBufferCollision matched to an earlier AddBufferCollision.
                if (bufferBlockingColliders.Remove(other)) {
                    Game.GetInstance().RemoveBufferCollision();
                }
                else {
                    Debug.Log("Something else no longer hitting carriage");
                }
            }
            else {
                Debug.Log("Some other collision ended");
            }
        }
        else if (this.gameObject.layer == LayerMask.NameToLayer("TrainLookahead")) {
            // Like the entry case, this fires whatever the other collider's layer is.
            GameManager.GetInstance().GetComponent<Train>().OnLookaheadCollisionEnd();
        }
    }
}
