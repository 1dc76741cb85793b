using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Sets (SET_GAME_ABS) or reads back (GET_GAME_ABS) the in-game ABS state of the pedals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalUSBAbsCommand
    {
        public DeviceCollection UsbCollection;
        public PedalSubFunctions UsbGroupCommand;
        [MarshalAs(UnmanagedType.U1)]
        public bool GameAbs;
    }
}
