// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour (base of the UI components) and EventSystem.
// EventSystem.current is the last enabled one; when no scene holds one, a kept "EventSystem" object is made.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem active;

        public static EventSystem current
        {
            get
            {
                if (active == null)
                {
                    var go = new GameObject("EventSystem");
                    Object.DontDestroyOnLoad(go);
                    active = go.AddComponent<EventSystem>();
                }

                return active;
            }
        }

        public int pixelDragThreshold { get; set; } = 10;

        // Headless no pointer selects anything.
        public GameObject currentSelectedGameObject => null;

        protected override void OnEnable() { active = this; }

        protected override void OnDisable()
        {
            if (active == this)
                active = null;
        }
    }
}
