using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>
    /// A command to the display: the command, a sub-command and a 16-bit value (little-endian), 4
    /// bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DisplayUsbCommand
    {
        public DisplayUsbCommandType UsbCommand;
        public byte SubCommand;
        public ushort Value;
    }
}
