// Stand-in for the Localization package's TableReference (UnityEngine.Localization.Tables), written from the calls the project makes.
using System;
using UnityEngine;

namespace UnityEngine.Localization.Tables
{
    /// <summary>Names a string table collection; only the name is kept.</summary>
    [Serializable]
    public struct TableReference
    {
        [SerializeField] private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName;

        public static implicit operator TableReference(string tableCollectionName)
        {
            return new TableReference { m_TableCollectionName = tableCollectionName };
        }

        public override string ToString() => m_TableCollectionName ?? string.Empty;
    }
}
