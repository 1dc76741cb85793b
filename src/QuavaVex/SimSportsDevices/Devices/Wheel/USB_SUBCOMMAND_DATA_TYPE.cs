using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The data bytes after a 3-byte command header, up to 64 bytes in all; FixedElementField is
    /// the first of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 61)]
    public struct USB_SUBCOMMAND_DATA_TYPE
    {
        public byte FixedElementField;
    }
}
