using System;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Where an input sits in the HID report: the button bit, axis or hat number.
    /// </summary>
    [Serializable]
    public class HIDInputMapping
    {
        public int Index;

        public HIDInputMapping(int index)
        {
            Index = index;
        }
    }
}
