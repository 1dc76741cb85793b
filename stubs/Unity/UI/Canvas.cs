// Stand-in for the engine's Canvas and RenderMode (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>
    /// Settings of a UI root. Nothing is drawn; pixelRect reports the screen a screen-space canvas
    /// would cover.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private bool m_PixelPerfect;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private float m_PlaneDistance = 100f;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public bool overrideSorting
        {
            get => m_OverrideSorting;
            set => m_OverrideSorting = value;
        }

        public bool pixelPerfect
        {
            get => m_PixelPerfect;
            set => m_PixelPerfect = value;
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value;
        }

        public float referencePixelsPerUnit
        {
            get => m_ReferencePixelsPerUnit;
            set => m_ReferencePixelsPerUnit = value;
        }

        public float planeDistance
        {
            get => m_PlaneDistance;
            set => m_PlaneDistance = value;
        }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        // A world-space canvas covers its own rect; the others cover the screen.
        public Rect pixelRect
        {
            get
            {
                if (m_RenderMode == RenderMode.WorldSpace && transform is RectTransform rt)
                {
                    return new Rect(0f, 0f, rt.rect.width, rt.rect.height);
                }
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
        }

        /// <summary>
        /// The body is empty in this stub, so nothing is rebuilt. In the engine this call makes
        /// every canvas update its content at once, which runs pending layout and graphic rebuilds.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
