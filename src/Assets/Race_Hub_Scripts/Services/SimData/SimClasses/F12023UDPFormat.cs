using System.Runtime.InteropServices;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 23 UDP format; packed, little endian. Its header is the one F1 24 kept.
    /// </summary>
    public static class F12023UDPFormat
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData23
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;
        }
    }
}
