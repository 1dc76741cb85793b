using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs
{
    /// <summary>
    /// One HID axis; ValueNorm is the raw value over the largest value of the axis range, clamped to
    /// 0..1.
    /// </summary>
    public class HIO_HIDAxis : HumanInterfaceObject
    {
        public HIDInputMapping HIDMapping { get; }
        public HIDInputRangeType Range { get; }
        public int ValueRaw { get; private set; }
        public float ValueNorm { get; private set; }

        protected override int SortIndex => HIDMapping.Index;

        public HIO_HIDAxis(float orientation, Vector3 position, int hidIndex, HIDInputRangeType range) : base(orientation, position)
        {
            HIDMapping = new HIDInputMapping(hidIndex);
            Range = range;
        }

        /// <summary>
        /// Returns true only when the raw value changed.
        /// </summary>
        public bool SetValueRaw(int valueRaw)
        {
            if (valueRaw == ValueRaw) return false;
            ValueRaw = valueRaw;
            ValueNorm = Mathf.Clamp01((float)valueRaw / ((1 << (int)Range) - 1));
            return true;
        }
    }
}
