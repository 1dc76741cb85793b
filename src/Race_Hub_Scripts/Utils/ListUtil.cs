/*
 * List helpers: move one item, expand a 32-bit field into booleans with bit 0 first, and build
 * lists filled with default values or with each distinct enum value.
 */
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.Utils
{
    public static class ListUtil
    {
        private const int BitCountUint = 32;

        /// <summary>
        /// newIndex applies after the removal: moving index 0 to 2 in [a, b, c] gives [b, c, a].
        /// </summary>
        public static void MoveItem<T>(this List<T> list, int oldIndex, int newIndex)
        {
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }

        /// <summary>
        /// Entry i holds bit i, so 5 gives true, false, true followed by 29 false entries.
        /// </summary>
        public static List<bool> BitfieldToBooleans(uint bitfield)
        {
            var list = CreatePopulatedList<bool>(BitCountUint);
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = Convert.ToBoolean((bitfield >> i) & 1);
            }
            return list;
        }

        /// <summary>
        /// Pads the list with false up to offset + 32, then overwrites entries offset through
        /// offset + 31; entries before offset and beyond that span keep their values.
        /// </summary>
        public static void BitfieldToBooleans(uint bitfield, List<bool> bits, int offset = 0)
        {
            if (bits.Capacity < BitCountUint + offset)
            {
                bits.Capacity = BitCountUint + offset;
            }
            while (bits.Count < BitCountUint + offset)
            {
                bits.Add(false);
            }

            for (int i = 0; i < BitCountUint; i++)
            {
                bits[i + offset] = Convert.ToBoolean((bitfield >> i) & 1);
            }
        }

        public static List<T> CreatePopulatedList<T>(int size)
        {
            var list = new List<T>(size);
            for (int i = 0; i < size; i++)
            {
                list.Add(default(T));
            }

            return list;
        }

        /// <summary>
        /// Enum.GetValues lists aliased names separately; Contains collapses equal values, so each
        /// numeric value appears once, in GetValues order.
        /// </summary>
        public static List<T> CreatePopulatedListOfEnums<T>() where T : Enum
        {
            var list = new List<T>();
            foreach (T enumValue in Enum.GetValues(typeof(T)))
            {
                if (!list.Contains(enumValue))
                {
                    list.Add(enumValue);
                }
            }
            return list;
        }
    }
}
