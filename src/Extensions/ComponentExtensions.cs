/*
 * Copies one component's state onto another of the same runtime type. Writable properties are
 * assigned directly first, then every instance field is deep-copied with DeepCopier, so field
 * values win where a setter also touched backing state.
 */
using System;
using System.Reflection;
using DeepCopy;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Extensions
{
    public static class ComponentExtensions
    {
        public static T GetCopyOf<T>(this T comp, T other) where T : Component
        {
            Type type = comp.GetType();
            // The runtime types must match exactly; a derived type counts as a mismatch. On a
            // mismatch the error is logged and null is returned, and comp is left unchanged.
            if (type != other.GetType())
            {
                Debug.LogError($"The type \"{type.AssemblyQualifiedName}\" of \"{comp}\" does not match the type \"{other.GetType().AssemblyQualifiedName}\" of \"{other}\"!");
                return null; // type mis-match
            }
            
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default;
            
            var propInfos = type.GetProperties(flags);
            foreach (var propInfo in propInfos)
            {
                if (propInfo.CanWrite)
                {
                    // Properties whose getter or setter throws are skipped silently, and the rest
                    // of the copy continues.
                    try
                    {
                        propInfo.SetValue(comp, propInfo.GetValue(other, null), null);
                    }
                    catch { }
                }
            }
            
            // With these flags, private fields declared on base classes are not returned, so only
            // this type's private fields and the public ones it inherits are copied.
            var fields = type.GetFields(flags);
            foreach (var field in fields)
            {
                field.SetValue(comp, DeepCopier.Copy<object>(field.GetValue(other)));
            }
            
            return comp as T;
        }
    }
}
