using System;
using System.Collections.Generic;
using System.Linq;

namespace Race_Hub_Scripts.Utils
{
    public static class TypeUtil
    {
        /// <summary>
        /// Every class of T's assembly that can be created and is a T: T itself when it is not
        /// abstract, and its non-abstract subclasses.
        /// </summary>
        public static IEnumerable<Type> GetImplementationsOf<T>()
        {
            return typeof(T).Assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type));
        }
    }
}
