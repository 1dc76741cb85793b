namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Last raw value of one clutch paddle in the legacy input model.
    /// </summary>
    public class ClutchPaddle
    {
        public ushort value;

        /// <summary>
        /// Returns true only when the value changed.
        /// </summary>
        public bool SetInputValues(ushort val)
        {
            if (val == value)
                return false;
            value = val;
            return true;
        }
    }
}
