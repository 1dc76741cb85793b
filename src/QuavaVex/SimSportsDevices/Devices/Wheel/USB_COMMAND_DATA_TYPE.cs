using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The data bytes after a 2-byte command header, up to 64 bytes in all; FixedElementField is
    /// the first of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 62)]
    public struct USB_COMMAND_DATA_TYPE
    {
        public byte FixedElementField;
    }
}
