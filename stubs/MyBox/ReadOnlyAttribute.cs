// Stand-in for MyBox's ReadOnly attribute (MyBox), written from the calls the project makes.
using System;
using UnityEngine;

namespace MyBox
{
    /// <summary>Inspector hint: the field is shown but not editable.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
