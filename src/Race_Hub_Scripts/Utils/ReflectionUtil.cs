/*
 * Distributes a flat collection of objects into the typed List properties of a host object using
 * reflection. It selects public instance properties of type List<X> where X is concrete and
 * assignable to T, and clears every such list. It then adds each child to the list whose element
 * type equals the child's runtime type, and can sort each list afterwards. A null list, a child
 * with no matching list or a missing method is logged and skipped rather than thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuavaVex.Services;

namespace Race_Hub_Scripts.Utils
{
    public static class ReflectionUtil
    {
        public static void FillListPropertiesFromListOfChildren<T>(object obj, IEnumerable<T> childList, bool sortLists)
        {
            var listProperties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(prop => prop.PropertyType.IsGenericType)
                .Where(prop => prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                .Where(prop => prop.PropertyType.GetGenericArguments()[0] is {IsAbstract: false, IsInterface: false})
                .Where(prop => typeof(T).IsAssignableFrom(prop.PropertyType.GenericTypeArguments[0]))
                .ToList();

            foreach (var listProp in listProperties)
            {
                var currentList = listProp.GetValue(obj);
                if (currentList == null)
                {
                    ErrorInformer.AddErrorWithTrace($"List with type {listProp.PropertyType.Name} | {listProp.PropertyType.GenericTypeArguments[0].Name} was null");
                    continue;
                }
                var clearMethodinfo = currentList.GetType().GetMethod("Clear");

                if (clearMethodinfo == null)
                {
                    ErrorInformer.AddErrorWithTrace($"No Clear method found on list {currentList}");
                    continue;
                }

                // Every list is cleared before any child is added, so afterwards the lists hold
                // only items from childList.
                clearMethodinfo.Invoke(currentList, null);
            }

            foreach (var child in childList)
            {
                var childType = child.GetType();

                // Matching is by exact runtime type, so a child of a subclass is not placed in a
                // list of its base class. When several properties share the element type, only the
                // first one receives the child.
                var listProp = listProperties.FirstOrDefault(prop => prop.PropertyType.GenericTypeArguments[0] == childType);
                if (listProp != null)
                {
                    var currentList = listProp.GetValue(obj);
                    if (currentList != null)
                    {
                        var methodinfo = currentList.GetType().GetMethod("Add");

                        if (methodinfo == null)
                        {
                            ErrorInformer.AddErrorWithTrace($"No Add method found on list {currentList}");
                            continue;
                        }

                        methodinfo.Invoke(currentList, new object[] { child });
                    }
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"No matching list found for {childType.Name}");
                }
            }

            if (sortLists)
            {
                foreach (var listProp in listProperties)
                {
                    var currentList = listProp.GetValue(obj);
                    if (currentList == null)
                    {
                        continue;
                    }
                    // Looks up the parameterless Sort, which orders by the element type's default
                    // comparer.
                    var sortMethodInfo = currentList.GetType().GetMethod("Sort", BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);

                    if (sortMethodInfo == null)
                    {
                        ErrorInformer.AddErrorWithTrace($"No Sort method found on list {currentList}");
                        continue;
                    }

                    sortMethodInfo.Invoke(currentList, null);
                }
            }
        }
    }
}
