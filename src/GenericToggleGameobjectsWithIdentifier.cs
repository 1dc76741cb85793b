using System;
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

/// <summary>
/// Game objects keyed by an identifier; exactly those keyed by the chosen one are active.
/// </summary>
[Serializable]
public class GenericToggleGameobjectsWithIdentifier<T>
{
    public List<SerializableKeyValuePair<T, GameObject>> gameObjects;

    public void SetActiveWithIdentifier(T identifier)
    {
        foreach (var pair in gameObjects)
        {
            pair.Val.SetActive(EqualityComparer<T>.Default.Equals(pair.Key, identifier));
        }
    }
}
