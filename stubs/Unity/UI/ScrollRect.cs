// Stand-in for the engine's UI ScrollRect (UnityEngine.UI), written from the calls the project makes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Scrolls content inside viewport. With no layout the normalized position is kept as data:
    /// setting it updates the scrollbars and raises onValueChanged, and moving a scrollbar sets it.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        // Starts at the top left, where the engine shows content anchored at the top.
        private Vector2 position = new Vector2(0f, 1f);

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public MovementType movementType
        {
            get => m_MovementType;
            set => m_MovementType = value;
        }

        public float elasticity
        {
            get => m_Elasticity;
            set => m_Elasticity = value;
        }

        public bool inertia
        {
            get => m_Inertia;
            set => m_Inertia = value;
        }

        public float decelerationRate
        {
            get => m_DecelerationRate;
            set => m_DecelerationRate = value;
        }

        public float scrollSensitivity
        {
            get => m_ScrollSensitivity;
            set => m_ScrollSensitivity = value;
        }

        public Scrollbar horizontalScrollbar
        {
            get => m_HorizontalScrollbar;
            set => SwapScrollbar(ref m_HorizontalScrollbar, value, SetHorizontalNormalizedPosition);
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set => SwapScrollbar(ref m_VerticalScrollbar, value, SetVerticalNormalizedPosition);
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>
        /// This is only stored. Unity moves the content by it each LateUpdate when inertia is on;
        /// nothing here reads it.
        /// </summary>
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get => position;
            set
            {
                // Each changed axis raises onValueChanged on its own. Going from (0, 1) to (0.5,
                // 0.5) fires twice, first with (0.5, 1). Unity raises it once, in LateUpdate.
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => position.x;
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => position.y;
            set => SetNormalizedPosition(value, 1);
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            }
            velocity = Vector2.zero;
            base.OnDisable();
        }

        private void SetHorizontalNormalizedPosition(float value)
        {
            SetNormalizedPosition(value, 0);
        }

        private void SetVerticalNormalizedPosition(float value)
        {
            SetNormalizedPosition(value, 1);
        }

        private void SwapScrollbar(ref Scrollbar field, Scrollbar value, UnityAction<float> listener)
        {
            if (field != null)
            {
                field.onValueChanged.RemoveListener(listener);
            }
            field = value;
            if (field != null && IsActive())
            {
                field.onValueChanged.AddListener(listener);
            }
        }

        // Content cannot rest outside its bounds unless movement is unrestricted.
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            // Unity does not clamp the value here; instead, Clamped or Elastic movement pulls the
            // content back afterwards. This stub clamps at once, so 1.4 becomes 1.
            if (m_MovementType != MovementType.Unrestricted)
            {
                value = Mathf.Clamp01(value);
            }
            float current = axis == 0 ? position.x : position.y;
            if (current == value)
            {
                return;
            }
            // Unity also zeroes the velocity on this axis when it moves the content. Here velocity
            // is left as it was.
            position = axis == 0 ? new Vector2(value, position.y) : new Vector2(position.x, value);
            Scrollbar bar = axis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar;
            if (bar != null)
            {
                bar.SetValueWithoutNotify(value);
            }
            m_OnValueChanged.Invoke(position);
        }
    }
}
