// Stand-in for TextMeshPro's TMP_InputField (TMPro), written from the calls the project makes.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Holds the edited text and raises the field's events; there is no typing, so focus
    /// only changes through ActivateInputField, DeactivateInputField, Select and selection by the
    /// event system.</summary>
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress,
            Password, Pin, Custom
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        private bool focused;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }

        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                SetText(m_Text, true);
            }
        }

        /// <summary>
        /// Only the value is stored here. In TextMeshPro, setting the content type also applies
        /// that type's character validation, line type and keyboard settings, and this stub has
        /// none of these.
        /// </summary>
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }

        public bool isFocused => focused;

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        /// <summary>Focuses an interactable field at once (the package waits a frame) and raises onSelect.</summary>
        public void ActivateInputField()
        {
            if (focused || !IsInteractable())
            {
                return;
            }
            focused = true;
            m_OnSelect.Invoke(m_Text);
        }

        /// <summary>Leaving a focused field ends the edit: onEndEdit, then onDeselect.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!focused)
            {
                return;
            }
            focused = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }

        public override void Select()
        {
            base.Select();
            ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        private void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            // Only the character limit is applied here. TextMeshPro also checks each character
            // against the content type's validation, so a field set to IntegerNumber keeps letters
            // in this stub but drops them in the package.
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            bool changed = value != m_Text;
            m_Text = value;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string('*', value.Length) : value;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = value.Length == 0;
            }
            if (changed && sendCallback)
            {
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
