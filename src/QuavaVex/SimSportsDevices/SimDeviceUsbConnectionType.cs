namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// How a device is reached: Windows HID file handles, WinUSB, or the CAN bus behind a
    /// CAN-capable wheelbase.
    /// </summary>
    public enum SimDeviceUsbConnectionType
    {
        Win32,
        WinUsb,
        HiCan
    }
}
