namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// A device reached through WinUSB instead of HID.
    /// </summary>
    public interface ISimSportsWinUsbDevice
    {
    }
}
