using System.Runtime.InteropServices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// A command for the CAN bus behind the wheelbase. The reply to CAN_HID_CMD_GET_ALL_DEV holds
    /// one CanDeviceInfoShort per device slot in its payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseCanCommandPacket
    {
        public WheelbaseReportIDs reportID;
        public WheelbaseUsbCommand command;
        public WheelbaseCanCommand canCommand;
        public fixed byte payload[56];
    }
}
