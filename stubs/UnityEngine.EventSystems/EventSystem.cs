// Stand-in for UnityEngine.EventSystems (own code): the host says whether the pointer is over the UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public bool pointerOverUI;

        void Awake() { current = this; }

        public bool IsPointerOverGameObject() { return pointerOverUI; }
    }
}
