namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// UsbGroupCommand values of the general collection, shared by wheels and pedals: the same
    /// numbers the wheel service sends for its firmware version and bootloader requests.
    /// </summary>
    public enum WheelGroupSubFunction : byte
    {
        Get_Firmware_Version = 0x02,
        Reboot_Into_Bootloader = 0x04
    }
}
