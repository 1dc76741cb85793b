// Stand-in for the engine's EventSystem (UnityEngine.EventSystems), written from the calls the project makes.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected object and tells objects when they are selected or deselected. There is no
    /// renderer, so raycasts find nothing and the pointer is never over a UI object.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 10;

        private GameObject selected;
        private bool selecting;

        /// <summary>
        /// The first enabled event system; assigning one makes it the first.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // An event system that was never enabled gets added here. The engine logs an error
                // and leaves its list unchanged.
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public bool sendNavigationEvents
        {
            get => m_sendNavigationEvents;
            set => m_sendNavigationEvents = value;
        }

        public int pixelDragThreshold
        {
            get => m_DragThreshold;
            set => m_DragThreshold = value;
        }

        public GameObject currentSelectedGameObject => selected;

        public bool alreadySelecting => selecting;

        /// <summary>
        /// This is always true here. The engine reports whether the application has focus.
        /// </summary>
        public bool isFocused => true;

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject newSelected, BaseEventData eventData)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + newSelected + "while already selecting an object.");
                return;
            }
            if (newSelected == selected)
            {
                return;
            }
            selecting = true;
            try
            {
                Send<IDeselectHandler>(selected, h => h.OnDeselect(eventData));
                selected = newSelected;
                Send<ISelectHandler>(selected, h => h.OnSelect(eventData));
            }
            finally
            {
                selecting = false;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this))
            {
                systems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        // Reaches the active, enabled handlers on the object, as the engine's event execution does.
        private static void Send<T>(GameObject target, Action<T> call)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            foreach (T handler in target.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled)
                {
                    continue;
                }
                call(handler);
            }
        }
    }
}
