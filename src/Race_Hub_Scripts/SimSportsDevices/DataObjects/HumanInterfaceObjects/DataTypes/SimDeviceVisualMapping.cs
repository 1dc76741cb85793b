using System;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Which light of its kind a visual composite is, e.g. the third RPM light.
    /// </summary>
    [Serializable]
    public class SimDeviceVisualMapping
    {
        public SimDeviceVisualType VisualType;
        public int Index;

        public SimDeviceVisualMapping(SimDeviceVisualType visualType, int index)
        {
            VisualType = visualType;
            Index = index;
        }
    }
}
