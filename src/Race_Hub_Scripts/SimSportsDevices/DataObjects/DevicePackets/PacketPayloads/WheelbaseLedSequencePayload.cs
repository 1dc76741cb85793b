using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads
{
    /// <summary>
    /// One packet of an LED frame in 8-bit colour: 18 LED slots of red, green and blue. The device
    /// shows the frame when the packet with refreshLeds 1 arrives. For a solid colour (value1 1)
    /// only the first slot is used and packetIndex carries the LED setting.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseLedSequencePayload
    {
        public const int LedCount = 18;

        public byte refreshLeds;
        public byte packetIndex;
        public fixed byte colors[LedCount * 3];
    }
}
