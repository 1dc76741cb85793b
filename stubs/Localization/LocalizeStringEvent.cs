// Stand-in for the Localization package's LocalizeStringEvent component (UnityEngine.Localization.Components), written from the calls the project makes.
using System;
using UnityEngine;
using UnityEngine.Localization.Events;

namespace UnityEngine.Localization.Components
{
    /// <summary>Passes its LocalizedString's text to OnUpdateString while enabled and on RefreshString.</summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEventString m_UpdateString = new UnityEventString();
        private LocalizedString subscribed;

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                Unsubscribe();
                m_StringReference = value;
                if (isActiveAndEnabled)
                {
                    Subscribe();
                }
            }
        }

        public UnityEventString OnUpdateString { get => m_UpdateString; set => m_UpdateString = value; }

        public void RefreshString()
        {
            if (m_StringReference != null)
            {
                UpdateString(m_StringReference.GetLocalizedString());
            }
        }

        public void SetEntry(string entryName)
        {
            m_StringReference ??= new LocalizedString();
            m_StringReference.TableEntryReference = entryName;
            RefreshString();
        }

        protected virtual void OnEnable()
        {
            Subscribe();
        }

        protected virtual void OnDisable()
        {
            Unsubscribe();
        }

        protected virtual void UpdateString(string value)
        {
            m_UpdateString.Invoke(value);
        }

        private void Subscribe()
        {
            if (m_StringReference != null && subscribed == null)
            {
                subscribed = m_StringReference;
                subscribed.StringChanged += UpdateString;
            }
        }

        private void Unsubscribe()
        {
            if (subscribed != null)
            {
                subscribed.StringChanged -= UpdateString;
                subscribed = null;
            }
        }
    }
}
