/*
 * Holds the default profile id, written as indented JSON.
 */
using System;
using UnityEngine;

[Serializable]
public class ProfileInfo
{
    [SerializeField]
    public string defaultProfileID;

    public string ToJson()
    {
        return JsonUtility.ToJson(this, true);
    }
}
