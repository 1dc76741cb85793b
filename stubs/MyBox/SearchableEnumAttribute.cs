// Stand-in for MyBox's SearchableEnum attribute (MyBox), written from the calls the project makes.
using System;
using UnityEngine;

namespace MyBox
{
    /// <summary>Inspector hint: draw the enum with a searchable picker.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class SearchableEnumAttribute : PropertyAttribute
    {
    }
}
