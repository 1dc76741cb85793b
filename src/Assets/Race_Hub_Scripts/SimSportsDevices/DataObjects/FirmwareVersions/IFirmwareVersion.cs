using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// A device's firmware or bootloader version, with how it stands against the newest one
    /// online.
    /// </summary>
    public interface IFirmwareVersion
    {
        string PresentableString { get; }
        UpdateState UpdateState { get; }
        /// <summary>
        /// Whether the program can flash this device to a supported version.
        /// </summary>
        bool Updateable { get; set; }
        bool IsDebugVersion { get; }
        void SetUpdateState(UpdateState updateState);
    }
}
