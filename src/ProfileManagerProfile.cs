using System;
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

/// <summary>
/// Profile used by ProfileManager. Profiles Keep track of a list of type T as well as a single item of type k
/// Keys with easy access is also available from start.
/// </summary>
[Serializable]
public class ProfileManagerProfile<T, K> where T : class where K : class
{
    public ProfileManagerProfile()
    {
        // Every new profile gets a fresh GUID; the JSON loader overwrites it with the stored id
        // when reading a file.
        id = System.Guid.NewGuid().ToString();
    }
    
    /// <summary>
    /// Id identifier for the profile, will be the same across program restarts.
    /// </summary>
    [SerializeField]
    public string id;
    
    /// <summary>
    /// Texual name of the profile
    /// </summary>
    [SerializeField] public string name = "Default";

    /// <summary>
    /// Serialized profile bools saved. This holds the different bool keys and their values.
    /// </summary>
    [SerializeField]
    public List<SerializableKeyValuePair<string, bool>> boolKeys = new List<SerializableKeyValuePair<string, bool>>();
    /// <summary>
    /// Serialized profile int saved. This holds the different int keys and their values.
    /// </summary>
    [SerializeField]
    public List<SerializableKeyValuePair<string, int>> intKeys = new List<SerializableKeyValuePair<string, int>>();
    /// <summary>
    /// Serialized profile string saved. This holds the different string keys and their values.
    /// </summary>
    [SerializeField]
    public List<SerializableKeyValuePair<string, string>> stringKeys = new List<SerializableKeyValuePair<string, string>>();
    /// <summary>
    /// Profile serializables saved.
    /// </summary>
    [SerializeField]
    private List<T> _profileSerializables;

    /// <summary>
    /// Profile single serializables saved.
    /// </summary>
    [SerializeField]
    private K _profileSerializablesSingle;

    #region Public Methods

    /// <summary>
    /// Serializes current profile to json. 
    /// </summary>
    /// <returns>Json String</returns>
    public string ToJson()
    {
        return JsonUtility.ToJson(this, true);
    }

    /// <summary>
    /// Replace the profileSerializables with the new one. Usecase here is mostly during updateOrAdd.
    /// </summary>
    /// <param name="newSerializables">Serializables to replace current list of serialized T type</param>
    public void ReplaceSerializables(List<T> newSerializables)
    {
        _profileSerializables = newSerializables;
    }
    
    /// <summary>
    /// Replace the profileSerializablesSingle with the new one. Usecase here is mostly during updateOrAdd.
    /// </summary>
    /// <param name="newSerializablesSingle">Serializables to replace current list of serialized k type</param>
    public void ReplaceSerializablesSingle(K newSerializablesSingle)
    {
        _profileSerializablesSingle = newSerializablesSingle;
    }

    /// <summary>
    /// Get the serializables in the profile as T type
    /// </summary>
    /// <returns>Serializables as T type.</returns>
    public List<T> GetSerializables()
    {
        return _profileSerializables;
    }

    /// <summary>
    /// Get the serializable as K type
    /// </summary>
    /// <returns>Serializable as K type.</returns>
    public K GetSerializablesSingle()
    {
        return _profileSerializablesSingle;
    }

    /// <summary>
    /// Add or update a bool key with a specific identifier.
    /// </summary>
    /// <param name="identifier">Identifier enum</param>
    /// <param name="state">Bool state</param>
    /// <typeparam name="T0">Identifier type</typeparam>
    public void AddOrUpdateBoolKey<T0>(T0 identifier, bool state) where T0 : Enum
    {
        string idString = identifier.ToString();
        // A key is the enum member name, so renaming an enum member orphans its stored value.
        foreach (var item in boolKeys)
        {
            if (item.Key == idString)
            {
                item.Val = state;
                return;
            }
        }
        
        SerializableKeyValuePair<string, bool> newEntry = new SerializableKeyValuePair<string, bool>()
        {
            Key = identifier.ToString(),
            Val = state
        };
        boolKeys.Add(newEntry);
    }
    
    /// <summary>
    /// Get a bool key value with a specific identifier.
    /// </summary>
    /// <param name="identifier">Identifier enum</param>
    /// <typeparam name="T0">Identifier type</typeparam>
    public bool GetBoolKey<T0>(T0 identifier) where T0 : Enum
    {
        string idString = identifier.ToString();
        foreach (var item in boolKeys)
        {
            if (item.Key == idString)
            {
                return item.Val;
            }
        }
        // A missing key is reported and reads as false, which callers cannot tell apart from a
        // stored false.
        QuavaVex.Services.ErrorInformer.AddErrorWithTrace($"no valid enum key for {identifier}", null);
        return false;
    }
    
    /// <summary>
    /// Add or update a int key with a specific identifier.
    /// </summary>
    /// <param name="identifier">Identifier enum</param>
    /// <param name="value">int value</param>
    /// <typeparam name="T0">Identifier type</typeparam>
    public void AddOrUpdateIntKey<T0>(T0 identifier, int value) where T0 : Enum
    {
        string idString = identifier.ToString();
        foreach (var item in intKeys)
        {
            if (item.Key == idString)
            {
                item.Val = value;
                return;
            }
        }
        
        SerializableKeyValuePair<string, int> newEntry = new SerializableKeyValuePair<string, int>()
        {
            Key = identifier.ToString(),
            Val = value
        };
        intKeys.Add(newEntry);
    }
    
    /// <summary>
    /// Get a int key value with a specific identifier.
    /// </summary>
    /// <param name="identifier">Identifier enum</param>
    /// <typeparam name="T0">Identifier type</typeparam>
    public int TryGetIntKey<T0>(T0 identifier) where T0 : Enum
    {
        string idString = identifier.ToString();
        foreach (var item in intKeys)
        {
            if (item.Key == idString)
            {
                return item.Val;
            }
        }
        // Int32.MinValue marks a missing key, so a genuinely stored MinValue looks absent.
        return Int32.MinValue;
    }
    
    /// <summary>
    /// Add or update a string key with a specific identifier.
    /// </summary>
    /// <param name="identifier">Identifier enum</param>
    /// <param name="value">string value</param>
    /// <typeparam name="T0">Identifier type</typeparam>
    public void AddOrUpdateStringKey<T0>(T0 identifier, string value) where T0 : Enum
    {
        string idString = identifier.ToString();
        foreach (var item in stringKeys)
        {
            if (item.Key == idString)
            {
                item.Val = value;
                return;
            }
        }
        
        SerializableKeyValuePair<string, string> newEntry = new SerializableKeyValuePair<string, string>()
        {
            Key = identifier.ToString(),
            Val = value
        };
        stringKeys.Add(newEntry);
    }
    
    /// <summary>
    /// Tries to get a string key value with a specific identifier.
    /// </summary>
    /// <param name="identifier">Identifier enum</param>
    /// <typeparam name="T0">Identifier type</typeparam>
    public string TryGetStringKey<T0>(T0 identifier) where T0 : Enum
    {
        string idString = identifier.ToString();
        foreach (var item in stringKeys)
        {
            if (item.Key == idString)
            {
                return item.Val;
            }
        }
        // A missing key returns empty, just like a stored empty string.
        return string.Empty;
    }
    #endregion
}
