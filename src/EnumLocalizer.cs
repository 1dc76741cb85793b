using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Maps each enum value to a LocalizedString set up in the inspector.
/// </summary>
[Serializable,]
public class EnumLocalizer<T> where T : Enum
{
    [SerializeField] List<EnumLocalizerItem<T>> localizerItems;

    /// <summary>
    /// Pass in an Enum (of the type that was specified in the Enumlocalizer during is creation*) to get the associated Localized value
    /// *eg. let's say the object was created with EnumLocalizer<TestEnum>, then call this method with an TestEnum value.
    /// Pass in the Enum type that you used to create the EnumLocalizer, with the `to get the localization from.
    /// </summary>
    /// <param name="stringEnum">Enum with which the localized string is fetched.</param>
    /// <returns>Localized string.</returns>
    public LocalizedString GetLocalizedString(T stringEnum)
    {
        foreach (var localizerItem in localizerItems)
        {
            // The first matching item wins, so duplicate entries for the same value are ignored.
            if (localizerItem.localizerEnum.Equals(stringEnum))
            {
                return localizerItem.localizedString;
            }
        }

        // Returns null when the value has no entry. GetLocalizedStringToString then throws on the
        // null.
        return null;
    }
    
    /// <summary>
    /// Pass in an Enum (of the type that was specified in the Enumlocalizer during is creation*) to get the associated Localized value
    /// *eg. let's say the object was created with EnumLocalizer<TestEnum>, then call this method with an TestEnum value.
    /// Get the localized string as a normal string instead of a "LocalizedString type"
    /// Pass in the Enum type that you used to create the EnumLocalizer, with the `to get the localization from.
    /// </summary>
    /// <param name="stringEnum">Enum with which the localized string is fetched.</param>
    /// <returns>Localized string.</returns>
    public string GetLocalizedStringToString(T stringEnum)
    {
        return GetLocalizedString(stringEnum).GetLocalizedString();
    }

    /// <summary>
    /// Get all Localized strings as a list of regular string instead of the "LocalizedString type"
    /// </summary>
    public List<string> GetAllLocalizedStringstoStrings()
    {
        var stringList = new List<string>();

        // The list follows the inspector order, not the enum's declared order.
        foreach (var localizerItem in localizerItems)
        {
            stringList.Add(localizerItem.localizedString.GetLocalizedString());
        }

        return stringList;
    }
}

[Serializable]
public class EnumLocalizerItem<T> where T : Enum
{
    public T localizerEnum;
    public LocalizedString localizedString;
}
