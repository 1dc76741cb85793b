using System.Runtime.InteropServices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// One profile slot of the wheelbase: written with set_profile_data, and the reply to
    /// get_profile_data (a WheelbaseCommandPacket with the slot in value), which echoes the command.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseProfilePacket
    {
        public byte reportID;
        public byte command;
        public ushort profileIndex;
        public WheelbaseProfilePayload profile;
    }
}
