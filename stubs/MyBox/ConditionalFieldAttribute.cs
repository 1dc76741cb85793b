// Stand-in for MyBox's ConditionalField attribute (MyBox), written from the calls the project makes.
using System;
using UnityEngine;

namespace MyBox
{
    /// <summary>Inspector hint: show the field only when another field (or a method) matches.
    /// Nothing is drawn here; the condition is only recorded.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ConditionalFieldAttribute : PropertyAttribute
    {
        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
            FieldToCheck = fieldToCheck;
            Inverse = inverse;
            CompareValues = compareValues ?? new object[0];
        }

        public ConditionalFieldAttribute(bool useMethod, string method, bool inverse = false)
        {
            UseMethod = useMethod;
            FieldToCheck = method;
            Inverse = inverse;
            CompareValues = new object[0];
        }

        public string FieldToCheck { get; }

        public bool Inverse { get; }

        public bool UseMethod { get; }

        public object[] CompareValues { get; }
    }
}
