// Stand-in for the DeepCopy package (DeepCopier.Copy), written from the calls the project makes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DeepCopy
{
    /// <summary>
    /// Copies an object graph field by field without running constructors, as the package does:
    /// every reachable object is copied once (shared references and cycles stay shared within the
    /// copy); strings, delegates, types and other immutable values are kept as they are.
    /// </summary>
    public static class DeepCopier
    {
        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static T Copy<T>(T source)
        {
            return (T)Copy(source, new Dictionary<object, object>(ReferenceComparer.Instance));
        }

        private static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null || IsKept(source.GetType()))
            {
                return source;
            }
            if (copies.TryGetValue(source, out object done))
            {
                return done;
            }

            object copy = memberwiseClone.Invoke(source, null);
            copies[source] = copy;
            if (copy is Array array)
            {
                if (!IsKept(array.GetType().GetElementType()))
                {
                    int[] index = new int[array.Rank];
                    CopyElements(array, index, 0, copies);
                }
                return copy;
            }
            for (Type type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsKept(field.FieldType))
                    {
                        field.SetValue(copy, Copy(field.GetValue(copy), copies));
                    }
                }
            }
            return copy;
        }

        private static void CopyElements(Array array, int[] index, int dimension, Dictionary<object, object> copies)
        {
            for (int i = array.GetLowerBound(dimension); i <= array.GetUpperBound(dimension); i++)
            {
                index[dimension] = i;
                if (dimension + 1 < array.Rank)
                {
                    CopyElements(array, index, dimension + 1, copies);
                }
                else
                {
                    array.SetValue(Copy(array.GetValue(index), copies), index);
                }
            }
        }

        private static bool IsKept(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof(string) || type == typeof(decimal)
                   || typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            bool IEqualityComparer<object>.Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
