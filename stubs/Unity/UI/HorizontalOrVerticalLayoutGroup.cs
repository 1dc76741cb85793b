// Stand-in for the engine's UI HorizontalOrVerticalLayoutGroup (UnityEngine.UI), written from the calls the project makes.
namespace UnityEngine.UI
{
    /// <summary>
    /// Spacing and the child flags are only stored here. Unity's setters mark the layout dirty, and
    /// its layout pass sizes and places the children by these values; here nothing reads them.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        public bool childForceExpandWidth
        {
            get => m_ChildForceExpandWidth;
            set => m_ChildForceExpandWidth = value;
        }

        public bool childForceExpandHeight
        {
            get => m_ChildForceExpandHeight;
            set => m_ChildForceExpandHeight = value;
        }

        public bool childControlWidth
        {
            get => m_ChildControlWidth;
            set => m_ChildControlWidth = value;
        }

        public bool childControlHeight
        {
            get => m_ChildControlHeight;
            set => m_ChildControlHeight = value;
        }

        public bool childScaleWidth
        {
            get => m_ChildScaleWidth;
            set => m_ChildScaleWidth = value;
        }

        public bool childScaleHeight
        {
            get => m_ChildScaleHeight;
            set => m_ChildScaleHeight = value;
        }

        public bool reverseArrangement
        {
            get => m_ReverseArrangement;
            set => m_ReverseArrangement = value;
        }
    }
}
