using System.Runtime.InteropServices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// set_all_leds in 16-bit colour (value1 3); the last packet of a frame is answered with a
    /// status reply.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseSetLedSequencePacket16Bit
    {
        public byte reportID;
        public byte command;
        public byte value1;
        public WheelbaseLedSequencePayload16Bit ledLightSequence;
    }
}
