using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Reply to request_status_calvelin (command reply_calvelin_status).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseCalvelin_StatusReplyPacket
    {
        public byte reportID;
        public byte command;
    }
}
