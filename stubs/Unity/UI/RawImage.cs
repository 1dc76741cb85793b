// Stand-in for the engine's UI RawImage (UnityEngine.UI), written from the calls the project makes.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture != value)
                {
                    m_Texture = value;
                    SetAllDirty();
                }
            }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set => m_UVRect = value;
        }

        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (m_Texture == null || rt == null)
            {
                return;
            }
            rt.anchorMax = rt.anchorMin;
            // Unity rounds each side to whole pixels. Here a 100-wide texture at a uv width of
            // 0.333 stays 33.3.
            rt.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }
}
