// Stand-in for the Localization package's LocalizedString (UnityEngine.Localization), written from the calls the project makes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>There are no string tables on this machine: the localized string is the entry
    /// reference's key text, formatted with string.Format when there are arguments (the key is
    /// returned unformatted if it does not fit them).</summary>
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        private ChangeHandler changeHandlers;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableReference TableReference { get => m_TableReference; set => m_TableReference = value; }

        public TableEntryReference TableEntryReference { get => m_TableEntryReference; set => m_TableEntryReference = value; }

        public List<object> Arguments { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(m_TableEntryReference.Key);

        /// <summary>Adding a handler calls it at once with the current string.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                changeHandlers += value;
                value?.Invoke(GetLocalizedString());
            }
            remove => changeHandlers -= value;
        }

        public string GetLocalizedString()
        {
            return Format(Arguments);
        }

        public string GetLocalizedString(params object[] args)
        {
            return args == null || args.Length == 0 ? Format(Arguments) : Format(args);
        }

        /// <summary>Calls the StringChanged handlers with the current string; false when there are none.</summary>
        public bool RefreshString()
        {
            if (changeHandlers == null)
            {
                return false;
            }
            changeHandlers(GetLocalizedString());
            return true;
        }

        public override string ToString() => $"{m_TableReference}/{m_TableEntryReference}";

        private string Format(IList<object> args)
        {
            string key = m_TableEntryReference.Key ?? string.Empty;
            if (args == null || args.Count == 0)
            {
                return key;
            }
            try
            {
                var array = new object[args.Count];
                args.CopyTo(array, 0);
                return string.Format(key, array);
            }
            catch (FormatException)
            {
                return key;
            }
        }
    }
}
