/*
 * Shows a dialog that lists which game data identifiers a given sim supports, limited to those
 * used by LED effects or display layouts or listed as always shown.
 * GatherSupportedGameDataIdentifiers looks up three availability tables for the sim, converts each
 * one into a dictionary keyed by identifier, merges them and filters by use. SpawnGameEffectDialog
 * then turns the result into localized, deduplicated and sorted lines, with flag entries first.
 * The static members reach the serialized strings and colors through the singleton Instance, so an
 * instance must exist before they are called.
 */
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

using MenuHandling.DialogBoxes;

using MyBox;

using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

using ServicesAndManagers;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Localization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class GameDataSupportedService : ServicesAndManagers.SingletonMonoBehaviour<GameDataSupportedService>
{
    [SerializeField]
    LocalizedString dialogTitle;

    [SerializeField]
    LocalizedString dialogText;

    [SerializeField]
    LocalizedString availableTypeCarDependent;

    [SerializeField]
    LocalizedString availableTypeTrackDependent;

    [SerializeField]
    LocalizedString availableTypeSessionDependent;

    [SerializeField]
    ColorStyleNames availableTypeColor;

    [SerializeField]
    List<GameDataWrapper.GameDataIdentifier> alwaysShowIdentifiers;


    /// <summary>
    /// Identifiers marked NotAvailable are left out. Each of the rest gets its human-friendly name
    /// plus an availability suffix; a car-dependent identifier, for example, gets its name followed
    /// by the colored, right-aligned car-dependent label.
    /// </summary>
    public static void SpawnGameEffectDialog(Sim_ID id)
    {
        var identifiers = new Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>();
        identifiers = Instance.GatherSupportedGameDataIdentifiers(id);
        var strings = new List<string>();
        var flags = new List<string>();
        var supportedIdentifiers = new List<GameDataWrapper.GameDataIdentifier>();

        foreach (KeyValuePair<GameDataWrapper.GameDataIdentifier, availableNew> pair in identifiers)
        {
            if (pair.Value != availableNew.NotAvailable)
            {
                var availableString = GetAvailableTypeLocalizedString(pair.Value);
                var fullString = GameDataMediator.GetGameDataIdentifierHumanFriendlyNameAsString(pair.Key);

                // The suffix is added only to a non-empty name, and an identifier with no name is
                // dropped entirely.
                if (!fullString.IsNullOrEmpty())
                {
                    fullString += availableString;
                }

                if (!string.IsNullOrEmpty(fullString))
                {
                    supportedIdentifiers.Add(pair.Key);

                   

                    // Entries are grouped by whether their displayed text contains "Flag". Outside
                    // that group, TractionControlActive is listed under the fixed text "TC Active"
                    // instead of its name.
                    if (fullString.Contains("Flag"))
                    {
                        flags.Add(fullString);
                    }
                    else if (pair.Key == GameDataWrapper.GameDataIdentifier.TractionControlActive)
                    {
                        strings.Add("TC Active");
                    }
                    else
                    {
                        strings.Add(fullString);
                    }
                }
            }
        }

        // Distinct removes repeated lines, such as several identifiers that share a name. Each
        // group is sorted on its own, so the flags stay ahead of the rest.
        strings = strings.Distinct().ToList();
        strings.Sort();

        flags = flags.Distinct().ToList();
        flags.Sort();

        var fullList = new List<string>();
        fullList.AddRange(flags);
        fullList.AddRange(strings);

        // The title is the localized title followed by the game's name; the confirm text is empty
        // and the cancel button is labelled Ok.
        DialogBoxHandler.SpawnNumberedListConfirmationDialog(
            Instance.dialogTitle.GetLocalizedString() + GameSettingMediator.GetGameNameFromID(id),
            fullList,
            Instance.dialogText.GetLocalizedString(),
            "",
            cancelButtonText: "Ok");


        
    }




    





    Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> GatherSupportedGameDataIdentifiers(Sim_ID id)
    {
        // TryGetValue leaves the out dictionary null when the sim has no entry in a table, and
        // GatherSupportedIdentifierOfT turns that null into an empty result.
        AvailableData.GetDictionary().TryGetValue(id, out Dictionary<KeyShort, availableNew> shortAvailables);
        AvailableData.GetFlagDictionary().TryGetValue(id, out Dictionary<FIA_Flags, availableNew> flagsAvailables);
        AvailableData.GetLEDDictionary().TryGetValue(id, out Dictionary<LED_EventNew, availableNew> ledAvailables);

        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> availableShortsIdentifiers = GatherSupportedIdentifierOfT<KeyShort>(shortAvailables);
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> availableFlagsIdentifiers = GatherSupportedIdentifierOfT<FIA_Flags>(flagsAvailables);
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> availableLedIdentifiers = GatherSupportedIdentifierOfT<LED_EventNew>(ledAvailables);



        List<Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>> identifierListsToMerge = new List<Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>>()
        {
            availableShortsIdentifiers,
            availableFlagsIdentifiers,
            availableLedIdentifiers
        };

        // The three tables must yield different identifiers, because
        // CombineSupportedIdentifierList uses Add, which throws on a repeated key.
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> combinedNotUsedIdentifiers = CombineSupportedIdentifierList(identifierListsToMerge);
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> usedUniqueIdentifiers = GetUsedIdentifiers(combinedNotUsedIdentifiers);

        return usedUniqueIdentifiers;
    }

    /// <summary>
    /// Converts an enum-keyed availability table into one keyed by GameDataIdentifier, keeping each
    /// availability value. Keys that map to None are skipped, with errors suppressed. If two keys
    /// map to the same identifier, Add throws.
    /// </summary>
    Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> GatherSupportedIdentifierOfT<T>(Dictionary<T, availableNew> originalDict) where T : Enum
    {
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> supportedIdentifiers = new Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>();

        //some dicts may be null, they are hardcoded and not user configured sometimes
        if (originalDict is null)
        {
            return supportedIdentifiers;
        }

        foreach (KeyValuePair<T, availableNew> pair in originalDict)
        {
            var identifier = GameDataMediator.GetGameDataIdentifier(pair.Key, suppressErrors: true);
            if (identifier != GameDataWrapper.GameDataIdentifier.None)
            {
                supportedIdentifiers.Add(identifier, pair.Value);
            }
        }

        return supportedIdentifiers;
    }

    Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> CombineSupportedIdentifierList(
        List<Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>> identifierLists)
    {
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> combinedDict = new Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>();
        foreach (Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> innerDict in identifierLists)
        {
            foreach (KeyValuePair<GameDataWrapper.GameDataIdentifier, availableNew> pair in innerDict)
            {
                combinedDict.Add(pair.Key, pair.Value);

            }
        }

        return combinedDict;
    }

    /// <summary>
    /// Keeps an identifier when it appears in the LED effects' used list (with
    /// alwaysShowIdentifiers merged in) or in any display layout. An identifier referenced only by
    /// a layout is kept, while one the sim supports but nothing uses is dropped.
    /// </summary>
    Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> GetUsedIdentifiers(Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> identifiers)
    {
        Dictionary<GameDataWrapper.GameDataIdentifier, availableNew> usedUniqueIdentifiers = new Dictionary<GameDataWrapper.GameDataIdentifier, availableNew>();

        List<GameDataWrapper.GameDataIdentifier> givenLedEffects = LEDEffectService.GetAllUsedIdentifiers();
        List<GameDataWrapper.GameDataIdentifier> givenDisplayLayoutIdentifiers = MediatorDisplayLayout.GetAllUsedGameDataIdentifiersInLayouts();

        // Always-shown identifiers are appended to the list returned by LEDEffectService, skipping
        // any already present, so they pass the first check below.
        foreach (GameDataWrapper.GameDataIdentifier identifier in alwaysShowIdentifiers)
        {
            if(!givenLedEffects.Contains(identifier))
            {
                givenLedEffects.Add(identifier);
            }
        }

        foreach (KeyValuePair<GameDataWrapper.GameDataIdentifier, availableNew> pair in identifiers)
        {
            if (givenLedEffects.Contains(pair.Key))
            {
                usedUniqueIdentifiers.TryAdd(pair.Key, pair.Value);
            }
            else if (givenDisplayLayoutIdentifiers.Contains(pair.Key))
            {
                usedUniqueIdentifiers.TryAdd(pair.Key, pair.Value);
            }
        }

        return usedUniqueIdentifiers;
    }

    /// <summary>
    /// Maps car, track and session dependence to their localized labels; every other value gives an
    /// empty string and so no suffix. A non-empty label is put in parentheses and wrapped in
    /// TextMeshPro rich-text tags that right-align it and color it with the hex value of the
    /// configured style.
    /// </summary>
    static string GetAvailableTypeLocalizedString(availableNew type)
    {
        string toReturn = string.Empty;
        switch (type)
        {
            case availableNew.CarDepending:
                toReturn = Instance.availableTypeCarDependent.GetLocalizedString();
                break;
            case availableNew.TrackDepending:
                toReturn = Instance.availableTypeTrackDependent.GetLocalizedString();
                break;
            case availableNew.SessionDepending:
                toReturn = Instance.availableTypeSessionDependent.GetLocalizedString();
                break;
            default:
                break;
        }


        string hexColor = ColorStyleUtil.Instance.GetColorFromStyle(Instance.availableTypeColor).ToHex();
        if(!string.Equals(toReturn, string.Empty))
        {
            toReturn = "<align=\"right\"><color=" + hexColor + "> (" + toReturn + ")</color></align>";
        }
        return toReturn;
    }

}
