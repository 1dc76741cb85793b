/*
 * Moves flag data between uint bitfields and dictionaries keyed by an enum, fills enum-keyed
 * dictionaries so every enum value has an entry, and builds or extends dictionaries from lists of
 * serializable pairs. Each bitfield method loops over Enum.GetValues and hands the per-value bit
 * work to ConverterUtil, so the ToBitfield methods expect a dictionary that already holds every
 * enum value, for example one made by PopulateNewWithDefault or completed with
 * PopulateMissingEnumEntriesWithDefault. The list methods differ in how they treat duplicates:
 * those using Add throw on a repeated key, while the concurrent builder keeps the first entry.
 */
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.StatusHolders;
using Race_Hub_Scripts.SimSportsDevices.XML;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Assets.Race_Hub_Scripts.Utils
{
    public static class DictionaryUtil
    {
        public static void SetStatusHoldersForDict<T>(ConcurrentDictionary<T, StatusHolderBool> dict, uint bitField) where T : Enum
        {
            foreach (T faultEnum in Enum.GetValues(typeof(T)))
            {
                bool status = ConverterUtil.BitShiftAndConvertToBool(bitField, faultEnum);
                // AddOrUpdate inserts a fresh holder for a missing key and, for an existing key,
                // swaps in a new StatusHolderBool rather than changing the old one, so code that
                // still holds the previous instance keeps seeing the previous status.
                dict.AddOrUpdate(faultEnum, new StatusHolderBool(status),
                    (key, exsistingStatusHolder) =>
                    {
                        // Assigning the lambda parameter only changes a local copy; what matters
                        // is the value returned to AddOrUpdate.
                        exsistingStatusHolder = new StatusHolderBool(status);
                        return exsistingStatusHolder;
                    });
            }
        }

        /// <summary>
        /// This function converts a dictionary of type <see cref="ConcurrentDictionary{T, K}"/> to a bitfield.
        /// To translate something like FaultEnum fault -> FaultStatusHolder we can first convert the dictionary to a dictionary of 
        /// FaultEnum fault -> bool (fault present?), and the converted that the a bitfield.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static uint ConvertStatusHolderDictToBitfield<T>(ConcurrentDictionary<T, StatusHolderBool> dict) where T : Enum
        {
            // The field starts at zero and is passed back into each call, so every enum value adds
            // its bit to the result of the previous iteration.
            uint field = 0;
            foreach (T sensor in Enum.GetValues(typeof(T)))
            {
                // The indexer throws KeyNotFoundException if any enum value has no entry, so the
                // dictionary must be fully populated first.
                field = ConverterUtil.SetBitInFieldFromEnum(dict[sensor].Status, sensor, field);
            }
            return field;
        }

        public static void ConvertBitfieldToBooleansForDict<T>(ConcurrentDictionary<T, bool> dict, uint bitField) where T : Enum
        {
            foreach (T faultEnum in Enum.GetValues(typeof(T)))
            {
                bool status = ConverterUtil.BitShiftAndConvertToBool(bitField, faultEnum);
                // Both the add and update paths store the same decoded bool, so after the loop
                // every enum value has an entry matching the bitfield, whatever the dictionary
                // held before.
                dict.AddOrUpdate(faultEnum, status,
                    (_, _) =>
                    {
                        return status;
                    });
            }
        }

        public static uint ConvertBooleanDictToBitfield<T>(ConcurrentDictionary<T, bool> dict) where T : Enum
        {
            uint field = 0;
            foreach (T sensor in Enum.GetValues(typeof(T)))
            {
                // Like the status-holder version, this throws if an enum value is missing from the
                // dictionary.
                field = ConverterUtil.SetBitInFieldFromEnum(dict[sensor], sensor, field);
            }
            return field;
        }

        /// <summary>
        /// Creates a new dictionary with a new default value for every enum entry.
        /// </summary>
        /// <typeparam name="Z"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        public static Z PopulateNewWithDefault<Z, T, K>()
            where Z : IDictionary<T, K>, new()
            where T : Enum
            where K : new()
        {
            // The new() constraints let a fresh instance be made per key, so for a value type such
            // as a list each enum value gets its own object rather than one shared instance.
            Z newDict = new();
            foreach (T key in Enum.GetValues(typeof(T)))
            {
                // The indexer rather than Add is used, so aliased enum members with the same
                // numeric value, which Enum.GetValues returns more than once, simply overwrite
                // each other instead of throwing.
                newDict[key] = new K();
            }
            return newDict;
        }

        public static void PopulateMissingEnumEntriesWithDefault<T, K>(this IDictionary<T, K> dictionary)
            where T : Enum
        {
            if (dictionary == null)
            {
                return;
            }
            foreach (T key in Enum.GetValues(typeof(T)))
            {
                // Existing entries are left untouched and only absent keys are added, which also
                // keeps aliased enum values from causing a duplicate-key exception.
                if (!dictionary.ContainsKey(key))
                {
                    // default(K) is null for reference types and zero or false for value types, so
                    // callers get placeholders, not constructed objects.
                    dictionary.Add(key, default);
                }
            }
            return;
        }

        public static Dictionary<T, K> FromSerializableKeyValueList<T, K>(List<SerializableKeyValuePair<T, K>> list)
        {
            Dictionary<T, K> dictionary = new();
            // A null list yields an empty dictionary rather than null, so callers can use the
            // result without a null check.
            if (list == null)
            {
                return dictionary;
            }
            foreach (SerializableKeyValuePair<T, K> sKVPair in list)
            {
                // Add throws ArgumentException if the list repeats a key.
                dictionary.Add(sKVPair.Key, sKVPair.Val);
            }
            return dictionary;
        }

        public static ConcurrentDictionary<T, K> ConcurrentDictionaryFromSerializableKeyValueList<T, K>(List<SerializableKeyValuePair<T, K>> list)
        {
            ConcurrentDictionary<T, K> dictionary = new();
            if (list == null)
            {
                return dictionary;
            }
            foreach (SerializableKeyValuePair<T, K> sKVPair in list)
            {
                // TryAdd ignores later duplicates, so the first pair for a key wins instead of an
                // exception being raised.
                dictionary.TryAdd(sKVPair.Key, sKVPair.Val);
            }
            return dictionary;
        }

        public static Dictionary<TKey, TVal> FromSerializableEnumPairList<TKey, TVal>(List<SerializableEnumPair<TKey, TVal>> list)
            where TKey : Enum
            where TVal : Enum
        {
            Dictionary<TKey, TVal> dictionary = new();
            if (list == null)
            {
                return dictionary;
            }
            foreach (SerializableEnumPair<TKey, TVal> sEPair in list)
            {
                dictionary.Add(sEPair.enum1, sEPair.enum2);
            }
            return dictionary;
        }

        /// <summary>
        /// Values are stored typed as Enum, which lets one dictionary hold values from several
        /// different enum types filled by repeated calls.
        /// </summary>
        public static void AddSerializableKeyValueListToDict<T, K>(List<SerializableKeyValuePair<T, K>> list, Dictionary<T, Enum> dictionary) where K : Enum
        {
            if (dictionary == null || list == null)
            {
                return;
            }
            foreach (SerializableKeyValuePair<T, K> entry in list)
            {
                dictionary.Add(entry.Key, entry.Val);
            }
        }

        public static void AddSerializableKeyValueListToDict<T, K>(List<SerializableKeyValuePair<T, K>> list, Dictionary<T, K> dictionary)
        {
            if (dictionary == null || list == null)
            {
                return;
            }
            foreach (SerializableKeyValuePair<T, K> entry in list)
            {
                dictionary.Add(entry.Key, entry.Val);
            }
        }

        /// <summary>
        /// Key and value swap places so lookups can go from the enum value back to the original
        /// key; Add throws if two entries share the same enum value.
        /// </summary>
        public static void AddSerializableKeyValueListToDictReverseKeyAndValue<T, K>(List<SerializableKeyValuePair<T, K>> list, Dictionary<Enum, T> dictionary) where K : Enum
        {
            if (dictionary == null || list == null)
            {
                return;
            }
            foreach (SerializableKeyValuePair<T, K> entry in list)
            {
                dictionary.Add(entry.Val, entry.Key);
            }
        }

        public static void AddSerializableEnumPairListToDict<T, K>(List<SerializableEnumPair<T, K>> list, Dictionary<T, Enum> dictionary)
            where T : Enum
            where K : Enum
        {
            if (dictionary == null || list == null)
            {
                return;
            }
            foreach (SerializableEnumPair<T, K> pair in list)
            {
                dictionary.Add(pair.enum1, pair.enum2);
            }
        }

        public static void AddSerializableEnumPairListToDictReversePair<T, K>(List<SerializableEnumPair<T, K>> list, Dictionary<Enum, T> dictionary)
            where T : Enum
            where K : Enum
        {
            if (dictionary == null || list == null)
            {
                return;
            }
            foreach (SerializableEnumPair<T, K> pair in list)
            {
                // The second enum becomes the key, so a repeated enum2 in the list throws.
                dictionary.Add(pair.enum2, pair.enum1);
            }
        }
    }

}
