using System.Runtime.InteropServices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets
{
    /// <summary>
    /// set_all_leds in 8-bit colour: value1 is 1 for one solid colour and 2 for a packet of a frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseSetLedSequencePacket
    {
        public byte reportID;
        public byte command;
        public byte value1;
        public WheelbaseLedSequencePayload ledLightSequence;
    }
}
