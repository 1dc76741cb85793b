namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Whether an analog unit (a clutch paddle) is plugged into the wheel; sent as one byte, 0
    /// when it is not.
    /// </summary>
    public enum ANALOG_CONNECTION : byte
    {
        CONNECTED = 0x01
    }
}
