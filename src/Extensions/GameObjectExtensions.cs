/*
 * Adds a component of type T and fills it with a copy of an existing component's state.
 */
using UnityEngine;

namespace Extensions
{
    public static class GameObjectExtensions
    {
        public static T AddComponent<T>(this GameObject go, T objectToCopy) where T : Component
        {
            // The new component has exactly type T. If objectToCopy is a subclass of T, GetCopyOf
            // returns null, but the added component stays on go.
            return go.AddComponent<T>().GetCopyOf(objectToCopy);
        }
    }
}
