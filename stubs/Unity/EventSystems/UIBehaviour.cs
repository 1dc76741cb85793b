// Stand-in for the engine's UIBehaviour (UnityEngine.EventSystems), written from the calls the project makes.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI components. The engine stand-in finds these lifecycle methods by name, so
    /// subclasses override them and the calls still arrive.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public bool IsDestroyed()
        {
            return this == null;
        }
    }
}
