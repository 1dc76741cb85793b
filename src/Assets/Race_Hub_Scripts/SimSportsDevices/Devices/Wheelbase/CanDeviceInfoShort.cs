using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// One device slot of the wheelbase's CAN device list, as the wheelbase sends it: the
    /// product id (0 for an empty slot) and the device's four-byte CAN serial.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CanDeviceInfoShort
    {
        public ushort pid;
        public fixed byte canSerial[4];
    }
}
