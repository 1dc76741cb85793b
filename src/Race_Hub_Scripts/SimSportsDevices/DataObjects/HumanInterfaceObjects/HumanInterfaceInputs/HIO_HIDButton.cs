using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs
{
    /// <summary>
    /// One HID button bit. CompositeIndex is the button's role inside its composite, e.g. 0 for
    /// minus and 1 for plus on an encoder.
    /// </summary>
    public class HIO_HIDButton : HumanInterfaceObject
    {
        public HIDInputMapping HIDMapping { get; }
        public int CompositeIndex { get; }
        public bool Pressed { get; private set; }

        protected override int SortIndex => HIDMapping.Index;

        public HIO_HIDButton(float orientation, Vector3 position, int hidIndex, int compositeIndex) : base(orientation, position)
        {
            HIDMapping = new HIDInputMapping(hidIndex);
            CompositeIndex = compositeIndex;
        }

        /// <summary>
        /// Returns true only when the state changed.
        /// </summary>
        public bool SetPressed(bool pressed)
        {
            if (pressed == Pressed) return false;
            Pressed = pressed;
            return true;
        }
    }
}
