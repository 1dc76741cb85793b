using System;
using System.Collections.Generic;
using UnityEngine.Localization;

/// <summary>
/// A warning shown for one device fault or status: its text may show the fault's error id as
/// {0}; error ids in errorIdsToIgnore do not raise it.
/// </summary>
[Serializable]
public class WarningUIObject<T> where T : Enum
{
    public T warningIdentifier;
    public LocalizedString warningText;
    public List<uint> errorIdsToIgnore;

    public uint ErrorId { get; set; }
}
