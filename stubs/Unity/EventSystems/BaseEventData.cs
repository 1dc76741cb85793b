// Stand-in for the engine's BaseEventData (UnityEngine.EventSystems), written from the calls the project makes.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }

        public void Reset()
        {
            used = false;
        }

        public GameObject selectedObject
        {
            // A null event system gives null here; Unity throws.
            get => eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            set
            {
                if (eventSystem != null)
                {
                    eventSystem.SetSelectedGameObject(value, this);
                }
            }
        }
    }
}
