using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs
{
    /// <summary>
    /// One HID hat switch. The HID value 0 to 7 is a direction clockwise from up; any other value is
    /// the centre (None).
    /// </summary>
    public class HIO_HIDHat : HumanInterfaceObject
    {
        public HIDInputMapping HIDMapping { get; }
        public HatDirectionType HatDirection { get; private set; } = HatDirectionType.None;

        protected override int SortIndex => HIDMapping.Index;

        public HIO_HIDHat(float orientation, Vector3 position, int hidIndex) : base(orientation, position)
        {
            HIDMapping = new HIDInputMapping(hidIndex);
        }

        /// <summary>
        /// Returns true only when the direction changed.
        /// </summary>
        public bool SetHatDirection(int hidValue)
        {
            HatDirectionType direction = hidValue >= 0 && hidValue <= 7 ? (HatDirectionType)(hidValue + 1) : HatDirectionType.None;
            if (direction == HatDirection) return false;
            HatDirection = direction;
            return true;
        }
    }
}
