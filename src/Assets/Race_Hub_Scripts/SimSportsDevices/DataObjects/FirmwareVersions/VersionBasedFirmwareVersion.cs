using System;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices.Devices.Wheel;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// A firmware version numbered major.minor.build. Two of them are equal when their numbers
    /// are; the update state is not compared.
    /// </summary>
    public class VersionBasedFirmwareVersion : IFirmwareVersion
    {
        public Version Version { get; }
        public UpdateState UpdateState { get; private set; }
        public bool Updateable { get; set; }

        /// <summary>
        /// Major version 0 is a development build that was never given a release number.
        /// </summary>
        public bool IsDebugVersion => Version != null && Version.Major == 0;

        public string PresentableString => Version?.ToString() ?? string.Empty;

        public VersionBasedFirmwareVersion(uint major, uint minor, uint build)
            : this(new Version((int)major, (int)minor, (int)build))
        {
        }

        public VersionBasedFirmwareVersion(Version version)
        {
            Version = version;
        }

        public static VersionBasedFirmwareVersion FromFirmwareVersionStruct(USB_VERSION_TYPE versionStruct)
        {
            return new VersionBasedFirmwareVersion(versionStruct.MAJOR, versionStruct.MINOR, versionStruct.BUILD);
        }

        public void SetUpdateState(UpdateState updateState)
        {
            UpdateState = updateState;
        }

        public override bool Equals(object obj)
        {
            return obj is VersionBasedFirmwareVersion other && Equals(Version, other.Version);
        }

        public override int GetHashCode()
        {
            return Version?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return PresentableString;
        }
    }
}
