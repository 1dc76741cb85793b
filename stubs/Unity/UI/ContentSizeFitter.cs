// Stand-in for the engine's UI ContentSizeFitter (UnityEngine.UI), written from the calls the project makes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Which axes follow the content size. Kept as data: there is no layout pass to resize anything.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get => m_HorizontalFit;
            set => m_HorizontalFit = value;
        }

        public FitMode verticalFit
        {
            get => m_VerticalFit;
            set => m_VerticalFit = value;
        }
    }
}
