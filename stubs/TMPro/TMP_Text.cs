// Stand-in for TextMeshPro's TMP_Text base class (TMPro), written from the calls the project makes.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Holds text and its layout settings; nothing is rendered, and preferred sizes are
    /// estimated from the text length and the font size.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected TMP_FontAsset m_fontAsset;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }

        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }

        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }

        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }

        public Vector4 margin { get => m_margin; set => m_margin = value; }

        public bool richText { get => m_isRichText; set => m_isRichText = value; }

        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }

        /// <summary>Estimate: the longest line, at about half the font size per character.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_text.Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * m_fontSize * 0.5f + m_margin.x + m_margin.z;
            }
        }

        /// <summary>Estimate: one line height (1.2 × font size) per line.</summary>
        public float preferredHeight => m_text.Split('\n').Length * m_fontSize * 1.2f + m_margin.y + m_margin.w;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void ForceMeshUpdate()
        {
        }
    }
}
