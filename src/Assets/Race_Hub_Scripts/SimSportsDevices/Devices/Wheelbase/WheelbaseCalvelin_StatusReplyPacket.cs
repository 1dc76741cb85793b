using System.Runtime.InteropServices;
using QuavaVex.SimSportsDevices.Devices.Wheel;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Reply to request_status_calvelin (command reply_calvelin_status): the firmware and
    /// bootloader versions and the serial number in ASCII, the only reply that carries them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseCalvelin_StatusReplyPacket
    {
        public const int SerialNumberLength = 10;

        public byte reportID;
        public byte command;
        public USB_FIRMWARE_VERSION_RESP_V2 firmwareVersion;
        public fixed byte serialNumber[SerialNumberLength];
    }
}
