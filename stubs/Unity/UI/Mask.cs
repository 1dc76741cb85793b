// Stand-in for the engine's UI Mask (UnityEngine.UI), written from the calls the project makes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set => m_ShowMaskGraphic = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public Graphic graphic => GetComponent<Graphic>();

        public virtual bool MaskEnabled()
        {
            return IsActive() && graphic != null;
        }
    }
}
