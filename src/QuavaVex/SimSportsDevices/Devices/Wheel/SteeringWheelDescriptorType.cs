namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// How the wheel presents itself over HID; ThreeGamepads is the legacy layout. Sent and read as
    /// one byte.
    /// </summary>
    public enum SteeringWheelDescriptorType : byte
    {
        ThreeGamepads = 0,
        OneGamepad = 1
    }
}
