namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// First byte of a wheel command: the HID collection it is addressed to.
    /// </summary>
    public enum USB_DESCRIPTOR_COLLECTION_TYPE : byte
    {
        USB_GAMEPAD_SETTINGS_COL_ID = 0x02
    }
}
