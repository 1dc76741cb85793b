// Stand-in for the engine's UI ColorBlock (UnityEngine.UI), written from the calls the project makes.
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// The tints a Selectable shows per state. A struct: change a copy, then assign it back.
    /// </summary>
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor
        {
            get => m_NormalColor;
            set => m_NormalColor = value;
        }

        public Color highlightedColor
        {
            get => m_HighlightedColor;
            set => m_HighlightedColor = value;
        }

        public Color pressedColor
        {
            get => m_PressedColor;
            set => m_PressedColor = value;
        }

        public Color selectedColor
        {
            get => m_SelectedColor;
            set => m_SelectedColor = value;
        }

        public Color disabledColor
        {
            get => m_DisabledColor;
            set => m_DisabledColor = value;
        }

        public float colorMultiplier
        {
            get => m_ColorMultiplier;
            set => m_ColorMultiplier = value;
        }

        public float fadeDuration
        {
            get => m_FadeDuration;
            set => m_FadeDuration = value;
        }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color32(255, 255, 255, 255),
            m_HighlightedColor = new Color32(245, 245, 245, 255),
            m_PressedColor = new Color32(200, 200, 200, 255),
            m_SelectedColor = new Color32(245, 245, 245, 255),
            m_DisabledColor = new Color32(200, 200, 200, 128),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f
        };

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor
                && pressedColor == other.pressedColor && selectedColor == other.selectedColor
                && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier
                && fadeDuration == other.fadeDuration;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorBlock other && Equals(other);
        }

        public override int GetHashCode()
        {
            return normalColor.GetHashCode() ^ (pressedColor.GetHashCode() << 2) ^ (disabledColor.GetHashCode() >> 2);
        }

        public static bool operator ==(ColorBlock a, ColorBlock b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ColorBlock a, ColorBlock b)
        {
            return !a.Equals(b);
        }
    }
}
