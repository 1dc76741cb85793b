namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>The touch type in bits 4-6 of a touch report's status byte.</summary>
    public enum DISPLAY_TOUCH_TYPE
    {
    }
}
