using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Asks for the profile GUID stored on the device; the reply carries its 16 bytes from byte 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GetGameProfileIDPackage
    {
        public byte DeviceCollection;
        public byte SubFunctions;
        public byte GetAnalogOptions;
    }
}
