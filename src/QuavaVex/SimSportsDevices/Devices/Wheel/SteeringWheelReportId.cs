namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Report ids of the three gamepad collections (HID collections 1, 3 and 4).
    /// </summary>
    public enum SteeringWheelReportId : byte
    {
        GamepadCol1 = 1,
        GamepadCol2 = 3,
        GamepadCol3 = 4
    }
}
