// Stand-in for the engine's UI Image (UnityEngine.UI), written from the calls the project makes.
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a sprite. overrideSprite, when set, is shown in place of sprite without replacing it.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_UseSpriteMesh;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;

        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite != value)
                {
                    m_Sprite = value;
                    SetAllDirty();
                }
            }
        }

        // Reading gives the sprite actually shown: the override when there is one, else sprite.
        public Sprite overrideSprite
        {
            get => activeSprite;
            set
            {
                if (m_OverrideSprite != value)
                {
                    m_OverrideSprite = value;
                    SetAllDirty();
                }
            }
        }

        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        public bool fillCenter
        {
            get => m_FillCenter;
            set => m_FillCenter = value;
        }

        // A new fill method starts again from its first origin.
        public FillMethod fillMethod
        {
            get => m_FillMethod;
            set
            {
                if (m_FillMethod != value)
                {
                    m_FillMethod = value;
                    m_FillOrigin = 0;
                }
            }
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool fillClockwise
        {
            get => m_FillClockwise;
            set => m_FillClockwise = value;
        }

        public int fillOrigin
        {
            get => m_FillOrigin;
            set => m_FillOrigin = value;
        }

        public bool useSpriteMesh
        {
            get => m_UseSpriteMesh;
            set => m_UseSpriteMesh = value;
        }

        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value);
        }

        public bool hasBorder
        {
            get
            {
                Sprite s = activeSprite;
                return s != null && (s.border.x != 0f || s.border.y != 0f || s.border.z != 0f || s.border.w != 0f);
            }
        }

        /// <summary>
        /// With no sprite this gives null. Unity instead falls back to the material's main texture,
        /// and then to a white texture.
        /// </summary>
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        // Sizes the rect to the sprite's pixels, scaled by the canvas reference pixels per unit.
        public override void SetNativeSize()
        {
            Sprite s = activeSprite;
            RectTransform rt = rectTransform;
            if (s == null || rt == null)
            {
                return;
            }
            Canvas c = canvas;
            // With no canvas this uses 100, while Unity reuses the last canvas value it cached.
            // For example, a 64 by 32 sprite at 32 pixels per unit under a reference of 100 gives
            // a scale of 3.125 and a size of 200 by 100.
            float scale = (c != null ? c.referencePixelsPerUnit : 100f) / s.pixelsPerUnit;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width * scale, s.rect.height * scale);
        }
    }
}
