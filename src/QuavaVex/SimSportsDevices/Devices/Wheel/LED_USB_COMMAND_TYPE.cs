namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Third byte of an LED command (UsbLedCommand).
    /// </summary>
    public enum LED_USB_COMMAND_TYPE : byte
    {
        LED_USB_SET_LED_RAINBOW_SETTINGS = 0x01
    }
}
