using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// Register addresses and values of the wheelbase. With set_user_device_and_operational_settings
    /// each address is written with its value; with start_read_drive_params the addresses are the
    /// ones to read, and the reply (reply_drive_params) carries them with their values. Address 0
    /// ends the list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseSetSettingsDataPacket
    {
        public const int RegisterCount = 9;

        public byte reportID;
        public byte command;
        public byte value1;
        public byte value2;
        public fixed ushort addrs[RegisterCount];
        public fixed int values[RegisterCount];
    }
}
