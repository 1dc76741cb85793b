/*
 * Collects the stored settings into lists, one per value type, where each entry pairs a setting
 * key enum with its value. The version string sits beside them, and the Serializable mark lets the
 * whole object be written and read in one piece.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

/// <summary>
/// All settings of the program as stored in the settings file, one list per value type.
/// </summary>
[Serializable]
public class SettingsContainer
{
    public string RaceHubVersion;
    public List<SerializableKeyValuePair<RaceHubSettingsBool, bool>> BoolSettings = new List<SerializableKeyValuePair<RaceHubSettingsBool, bool>>();
    /// <summary>
    /// Enum-typed settings keep their value as an int, not as the enum itself.
    /// </summary>
    public List<SerializableKeyValuePair<RaceHubSettingsEnum, int>> EnumSettings = new List<SerializableKeyValuePair<RaceHubSettingsEnum, int>>();
    public List<SerializableKeyValuePair<RaceHubSettingsFloat, float>> FloatSettings = new List<SerializableKeyValuePair<RaceHubSettingsFloat, float>>();
    public List<SerializableKeyValuePair<RaceHubSettingsInt, int>> IntSettings = new List<SerializableKeyValuePair<RaceHubSettingsInt, int>>();
    public List<SerializableKeyValuePair<RaceHubSettingsString, string>> StringSettings = new List<SerializableKeyValuePair<RaceHubSettingsString, string>>();
    /// <summary>
    /// Every list starts empty rather than null, so a new container can be filled straight away.
    /// </summary>
    public List<SerializableKeyValuePair<RaceHubSettingsVector4, Vector4>> VectorSettings = new List<SerializableKeyValuePair<RaceHubSettingsVector4, Vector4>>();
}
