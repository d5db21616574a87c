using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TutorialTrigger : MonoBehaviour
{
  public enum TutorialNum
  {
    Coins,
    Pickup,
    DropOff,
    End,
  }
  public TutorialNum tutorialNum;
  public Transform highlightLocator;

  /// <summary>
  /// Fires for any collider that enters, not only the player's.
  /// </summary>
  void OnTriggerEnter()
  {
    // tell the game that we touched a trigger
    Game.GetInstance().OnTutorialTriggered(this);
  }
}
