// Stand-in for MyBox's string, collection and colour extension methods (MyBox), written from the calls the project makes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MyBox
{
    public static class MyExtensions
    {
        public static bool IsNullOrEmpty(this string source)
        {
            return string.IsNullOrEmpty(source);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static bool NotNullOrEmpty<T>(this ICollection<T> collection)
        {
            return !collection.IsNullOrEmpty();
        }

        /// <summary>"#RRGGBB", alpha left out.</summary>
        public static string ToHex(this Color color)
        {
            return "#" + Channel(color.r) + Channel(color.g) + Channel(color.b);
        }

        private static string Channel(float value)
        {
            return ((int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f)).ToString("X2");
        }
    }
}
