/*
 * Holds one display layout's name, tooltip, 3D flag and test flag. It also collects the game data
 * identifiers used by every DisplayLayoutElementBase on this object and its children, so callers
 * can learn which data the layout needs.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Localization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class DisplayLayout : MonoBehaviour
{
    [SerializeField] private string layoutName;
    [SerializeField] private LocalizedString tooltipText;
    [SerializeField] public bool layout3D;
    [SerializeField] private bool testLayout;

    public bool externalLayout = false;
    private bool nameEditable;
    
    public string LayoutName { get => layoutName; }
    public LocalizedString TooltipText { get => tooltipText; }

    public bool GetEditableState()
    {
        return nameEditable;
    }

    public bool IsLayoutTest()
    {
        return testLayout;
    }

    /// <summary>
    /// Identifiers are gathered in the order the elements are found, and each one is kept once,
    /// checked with List.Contains. An element with no identifiers adds nothing, and a layout with
    /// no elements returns an empty list.
    /// </summary>
    public List<GameDataWrapper.GameDataIdentifier> GetAllUsedIdentifiers()
    {
        DisplayLayoutElementBase[] displayLayoutElements = gameObject.transform.GetComponentsInChildren<DisplayLayoutElementBase>();
        List<GameDataWrapper.GameDataIdentifier> layoutIdentifiers = new List<GameDataWrapper.GameDataIdentifier>();
        foreach (DisplayLayoutElementBase displayLayoutElement in displayLayoutElements)
        {
            foreach (GameDataWrapper.GameDataIdentifier gameDataIdentifier in displayLayoutElement.GetDataIdentifiers())
            {
                if (!layoutIdentifiers.Contains(gameDataIdentifier))
                {
                    layoutIdentifiers.Add(gameDataIdentifier);
                }
            }
        }
        return layoutIdentifiers;
    }
}
