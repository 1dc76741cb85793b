using System;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Which control of its kind an input composite is, e.g. the second encoder.
    /// </summary>
    [Serializable]
    public class SimDeviceInputMapping
    {
        public SimDeviceInputType InputType;
        public int Index;

        public SimDeviceInputMapping(SimDeviceInputType inputType, int index)
        {
            InputType = inputType;
            Index = index;
        }
    }
}
