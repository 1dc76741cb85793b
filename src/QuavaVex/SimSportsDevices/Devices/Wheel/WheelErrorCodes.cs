namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Error codes a wheel reports; the warning UI shows the number as the error id.
    /// </summary>
    public enum WheelErrorCodes : uint
    {
        ERROR_DISPLAY_NOT_INIT = 1
    }
}
