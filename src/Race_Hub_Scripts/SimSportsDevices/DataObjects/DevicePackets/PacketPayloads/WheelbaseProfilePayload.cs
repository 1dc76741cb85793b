using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads
{
    /// <summary>
    /// One wheelbase profile as the device stores it: the name in ASCII, padded with zeros, the
    /// simple-mode flag, the profile settings by their WheelbaseProfileSettings value and the
    /// simple-mode sliders by their SimpleUISetting value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseProfilePayload
    {
        public const int NameLength = 20;
        public const int SettingsCount = 6;
        public const int SimpleUISettingsCount = 2;

        public fixed byte name[NameLength];
        public byte isSimple;
        public fixed int settings[SettingsCount];
        public fixed int simpleUISettings[SimpleUISettingsCount];
    }
}
