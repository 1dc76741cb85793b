/*
 * Lays out the reply to the profile header request byte for byte with no padding, so it can be
 * read straight from the report.
 */
using System.Runtime.InteropServices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// Reply to requestprofileheaderdata, which echoes the command.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseProfileStoreHeaderPacket
    {
        public byte reportID;
        public byte command;
        /// <summary>
        /// Starts right after the two single-byte fields, at byte 2.
        /// </summary>
        public WheelbaseProfileStoreHeader profileHeader;
    }
}
