using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Version of the layout the wheelbase stores its profiles in; a firmware update that changes
    /// it changes how the profiles are kept.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseProfileStoreHeader
    {
        public byte structversion_major;
        public byte structversion_minor;
    }
}
