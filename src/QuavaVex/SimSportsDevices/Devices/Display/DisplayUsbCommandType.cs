namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>
    /// The display's USB commands. A reply echoes its command in its first byte; a finished image
    /// answers IMGNEXT followed by IMGCOMPLETE.
    /// </summary>
    public enum DisplayUsbCommandType : byte
    {
        USB_COMMAND_DISPLAY_IMGNEXT = 0x01,
        USB_COMMAND_DISPLAY_IMGCOMPLETE = 0x02,
        USB_COMMAND_DISPLAY_GET_STATUS = 0x03,
        USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT = 0x04,
        USB_COMMAND_DISPLAY_GET_BRIGHTNESS = 0x05,
        USB_COMMAND_DISPLAY_SET_BRIGHTNESS = 0x06,
        USB_COMMAND_DISPLAY_SET_BACKLIGHT = 0x07,
        USB_COMMAND_DISPLAY_GET_TOUCH = 0x08
    }
}
