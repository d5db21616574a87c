// Stands in for UnityEngine.EventSystems: UIBehaviour, BaseMeshEffect and EventSystem (the current one, its selection).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseMeshEffect : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        // the last one enabled
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        // no pointer ever rests over the UI here
        public bool IsPointerOverGameObject() { return false; }
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
}
