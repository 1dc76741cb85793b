namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Bit positions in the status reply's valravoStatusBits field.
    /// </summary>
    public enum WheelbaseValravoStatusBits
    {
        HIGH_TORQUE_MODE_BIT = 0,
        UNSAVED_SETTINGS_BIT = 1,
        SERVO_STANDBY_BIT = 2
    }
}
