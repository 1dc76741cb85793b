namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Report IDs of the HID collections a pedal set sends input on.
    /// </summary>
    public enum DeviceCollectionReportId : byte
    {
        Gamepad = 1
    }
}
