using System;

namespace QuavaVex.Utils
{
    public static class ArrayUtil
    {
        /// <summary>
        /// Puts a new T into every empty slot of the array and returns the same array.
        /// </summary>
        public static T[] PopulateWithDefault<T>(T[] array) where T : new()
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == null)
                {
                    array[i] = new T();
                }
            }
            return array;
        }

        public static T[] CreateArrayAndPopulateWithDefault<T>(int length) where T : new()
        {
            return PopulateWithDefault(new T[length]);
        }

        /// <summary>
        /// A copy of length elements starting at index.
        /// </summary>
        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
