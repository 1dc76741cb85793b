namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>The touch event in bits 0-3 of a touch report's status byte.</summary>
    public enum DISPLAY_TOUCH_EVENT
    {
        TE_NO_EVENT = 0,
        TE_DOWN = 1,
        TE_UP = 2,
        TE_MOVE = 3
    }
}
