// Stand-in for MyBox's ButtonMethod attribute (MyBox), written from the calls the project makes.
using System;

namespace MyBox
{
    public enum ButtonMethodDrawOrder
    {
        BeforeInspector,
        AfterInspector
    }

    /// <summary>Inspector hint: show a button that calls the method.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonMethodAttribute : Attribute
    {
        public ButtonMethodAttribute(ButtonMethodDrawOrder drawOrder = ButtonMethodDrawOrder.AfterInspector)
        {
            DrawOrder = drawOrder;
        }

        public ButtonMethodDrawOrder DrawOrder { get; }
    }
}
