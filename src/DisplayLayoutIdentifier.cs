/*
 * Serializable data types that describe display layout elements. Each element pairs a serializable
 * part (device type, game data identifiers, element type, name, state flags and colors) with
 * runtime callbacks, and a profile groups element data under a Guid. Two elements compare as equal
 * when their device type, first game data identifier and element type match.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

using QuavaVex.SimSportsDevices;

using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine.UI;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;



[Serializable]
public class DisplayLayoutIdentifier
{
    public List<DisplayLayoutIdentifierSerializables> Serializables = new();


}


[Serializable]
public class DisplayLayoutIdentifierSerializables
{
    public bool Compare()
    {
        // Every instance compares equal, whatever its contents.
        return true;
    }
}

[Serializable]
public class DisplayLayoutElementIdentifier
{
    public DisplayLayoutElementIdentifierSerializables Serializables = new DisplayLayoutElementIdentifierSerializables();
    /// <summary>
    /// Unity does not serialize delegate fields, so these callbacks stay null after loading until
    /// code assigns them.
    /// </summary>
    public Action<bool> setStateAction;
    public Action<bool> setStateTempAction;
    public Action<bool, float> overrideDataAction;
    public Action<List<Color>> setColorAction;
    public Action stopEffectAction;

    public string overrideName;
    public int priorityLevel;

}
    [Serializable]
    public class DisplayLayoutElementIdentifierSerializables
    {   
        public SimDeviceType SimDeviceType;
        /// <summary>
        /// Lets data saved under the old field name GameDataIdentifier load into this list.
        /// </summary>
        [FormerlySerializedAs("GameDataIdentifier")]
        public List<GameDataWrapper.GameDataIdentifier> GameDataIdentifiers;
        public DisplayLayoutElementType DisplayLayoutElementType;
        public string name;
        public bool state;
        public bool tempState;
        public List<Color> Color = new List<Color>();
        

    public bool Compare(DisplayLayoutElementIdentifierSerializables serializablesToCompare)
    {
        // Name, states and colors are ignored. Both lists must hold at least one identifier, or
        // the index throws.
        return SimDeviceType == serializablesToCompare.SimDeviceType
            && GameDataIdentifiers[0] == serializablesToCompare.GameDataIdentifiers[0]
            && DisplayLayoutElementType == serializablesToCompare.DisplayLayoutElementType;
    }
}


[Serializable]
public class DisplayLayoutElementProfile
{
    public Guid id;
    public List<DisplayLayoutElementIdentifierSerializables> Serializables = new();
}
