// Stand-in for the Localization package's TableEntryReference (UnityEngine.Localization.Tables), written from the calls the project makes.
using System;
using UnityEngine;

namespace UnityEngine.Localization.Tables
{
    /// <summary>Names a table entry by key. With no string tables on this machine the key text
    /// is itself the localized string.</summary>
    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField] private string m_Key;

        public string Key => m_Key;

        public static implicit operator TableEntryReference(string key)
        {
            return new TableEntryReference { m_Key = key };
        }

        public override string ToString() => m_Key ?? string.Empty;
    }
}
