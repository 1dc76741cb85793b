using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// The HID buttons of a hat that is read as one button per direction.
    /// </summary>
    [Serializable]
    public class HidInputMappingHatButton
    {
        public List<HIDInputMapping> HidButtonIndexes = new List<HIDInputMapping>();
    }
}
