using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// A wheelbase command with up to two values, e.g. the profile index for activate_profile.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseCommandPacket
    {
        public byte reportID;
        public byte command;
        public ushort value;
        public ushort value2;
    }
}
