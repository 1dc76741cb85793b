namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Second byte of a wheel command (UsbGroupCommand).
    /// </summary>
    public enum USB_WHEEL_COMMAND_TYPE : byte
    {
        USB_PACK_LED_COMMAND = 0x52
    }
}
