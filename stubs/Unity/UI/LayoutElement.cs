// Stand-in for the engine's UI LayoutElement (UnityEngine.UI), written from the calls the project makes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Size wishes for the parent layout group; -1 means not set.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        /// <summary>
        /// These values are only stored here. Unity's LayoutElement reports them to layout groups
        /// through the layout element interfaces and marks the layout for rebuild on each change;
        /// nothing here reads them.
        /// </summary>
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout
        {
            get => m_IgnoreLayout;
            set => m_IgnoreLayout = value;
        }

        public virtual float minWidth
        {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }

        public virtual float minHeight
        {
            get => m_MinHeight;
            set => m_MinHeight = value;
        }

        public virtual float preferredWidth
        {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public virtual float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }

        public virtual float flexibleWidth
        {
            get => m_FlexibleWidth;
            set => m_FlexibleWidth = value;
        }

        public virtual float flexibleHeight
        {
            get => m_FlexibleHeight;
            set => m_FlexibleHeight = value;
        }

        public virtual int layoutPriority
        {
            get => m_LayoutPriority;
            set => m_LayoutPriority = value;
        }
    }
}
