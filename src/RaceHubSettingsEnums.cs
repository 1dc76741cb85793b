/// <summary>
/// Keys for application settings grouped by value type (bool, enum, float, int and Vector4),
/// together with the ways a game can be set up and the software release stages.
/// </summary>
public enum RaceHubSettingsBool
{
    /// <summary>
    /// Bool keys carry explicit numbers, so a new key needs its own number rather than shifting the
    /// others.
    /// </summary>
    WheelbaseAutoEnableHighTorque = 0,
    DeviceLedIdleMode = 1,
    HideWhenMinimized = 2,
    StartWithWindows = 3,
    StartMinimized = 4,
    ResolutionUp = 5,
    DeviceLedIdleModeUseRotational = 6,
    WheelRevLightSmoothMode = 7,
    PhotosensitivityWarningAccepted = 8,
    PhotosensitivityWarningDontShowAgain = 9,
    LowSpecRenderingMode = 10,
    DisableOptimizations = 11,
    DisableLEDCommunication = 12,
    iRacing360Hz = 13,
    DownloadPresetsAfterUpgradePressed = 14,
    VoucherDontShowAgain = 15,
    /// <summary>
    /// Sits at 999, apart from the consecutive values 0 to 15.
    /// </summary>
    TestDontShowDialogBool = 999
}
public enum RaceHubSettingsEnum
{
    LedIdleMode
}
public enum RaceHubSettingsFloat
{
    OspAudioVolume
}
public enum RaceHubSettingsInt
{
    DeviceRenderingSyncCount,
    DisplayLayoutSelected
}
public enum RaceHubSettingsVector4
{
    UserColor1
}
public enum GameSettingType
{
    NoSetup,
    PortSetup,
    PluginSetup,
    ManualSetup,
    DriveFileSetup,
    GameNotDetected,
    iRace360Setup
}
public enum SWVersionType
{
    DEVTEST,
    USERTEST,
    PREALPHA,
    ALPHA,
    BETA,
    RELEASECANDIDATE,
    RELEASE,
    REVIEWERRELEASE
}
