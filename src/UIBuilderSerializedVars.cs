/*
 * Holds the inspector-assigned prefabs, sprites and localized default labels that UIBuilder reads
 * through the singleton instance. Title and text prefabs sit in key-value lists and are found by a
 * linear search on their enum type. A missing key logs an error with a trace and returns null.
 */
using System.Collections.Generic;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

public class UIBuilderSerializedVars : SingletonMonoBehaviour<UIBuilderSerializedVars>
{
    public GameObject UIBuilderFramePrefab;
    public GameObject UIBuilderFramePrefabHorLayout;
    public GameObject UIBuilderFramePrefabVerLayout;
    public GameObject UIBuilderFramePrefabGridLayout;
    public GameObject PrefabButtonActive;
    public GameObject PrefabButtonText;
    public GameObject PrefabImage;
    public GameObject prefabCheckbox;
    public GameObject prefabScrollView;
    public GameObject prefabInputField;
    public Sprite defaultBorder;
    public Sprite defaultGradientBorder;
    public Sprite defaultShadowSprite;
    public Sprite defaultInfoSprite;
    public Sprite defaultAlertSprite;
    public Sprite defaultErrorSprite;
    public Sprite defaultConfirmSprite;
    public LocalizedString defaultOKText;
    public LocalizedString defaultCancelText;
    public LocalizedString defaultYesText;
    public LocalizedString defaultAcceptText;
    public LocalizedString defaultNoText;
    [SerializeField] private List<SerializableKeyValuePair<TextTitleType,GameObject>> titlePrefabs;
    [SerializeField] private List<SerializableKeyValuePair<TextBaseType, GameObject>> textBasePrefabs;

    /// <summary>
    /// With duplicate keys, the first matching entry in list order wins.
    /// </summary>
    public GameObject GetTitlePrefab(TextTitleType type)
    {
        foreach (var titlePrefab in titlePrefabs)
        {
            if (titlePrefab.Key == type)
            {
                return titlePrefab.Val;
            }
        }
        ErrorInformer.AddErrorWithTrace("Tried to get title prefab. But couldn't find one matching the key.");
        return null;
    }

    public GameObject GetTextPrefab(TextBaseType type)
    {
        // Same search as GetTitlePrefab over the text prefab list: the first match is returned, or
        // null after logging when none matches.
        foreach (var text in textBasePrefabs)
        {
            if (text.Key == type)
            {
                return text.Val;
            }
        }
        ErrorInformer.AddErrorWithTrace("Tried to get title prefab. But couldn't find one matching the key.");
        return null;
    }
}
