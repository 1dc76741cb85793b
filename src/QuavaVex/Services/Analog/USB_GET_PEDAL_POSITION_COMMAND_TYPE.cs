using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Get_Pedal_Position: the request is the first three bytes; the reply adds where the pedal
    /// on that analog input sits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_GET_PEDAL_POSITION_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public PedalSubFunctions UsbGroupCommand;
        public byte AnalogIndex;
        public PedalPosition PedalPosition;
    }
}
