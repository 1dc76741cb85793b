using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads
{
    /// <summary>
    /// One packet of an LED frame in 16-bit colour: 27 LED slots in RGB555. The device shows the
    /// frame when the packet with refreshLeds 1 arrives.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseLedSequencePayload16Bit
    {
        public const int LedCount = 27;

        public byte refreshLeds;
        public byte packetIndex;
        public fixed ushort colors[LedCount];
    }
}
