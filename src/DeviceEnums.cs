/// <summary>
/// Enumerations for device add and remove events, the device property that changed, pedal inputs
/// and sensor kinds, wheelbase safety settings, and steering wheel button, clutch, color and error
/// categories; most members are numbered implicitly from 0.
/// </summary>
public enum DeviceChangedEventType
{
    Added,
    Removed
}
public enum DevicePropertyEventType
{
    CalibrationMax,
    CalibrationMin,
    DeadzoneMax,
    DeadzoneMin,
    DeadzoneMaxPercent,
    DeadzoneMinPercent,
    CalibrationsAndDeadzones,
    RGB,
    ClutchConnection,
    ResponseCurve,
    ResponseCurveActive,
    AnalogInput,
    DeviceOverrides,
    FirmwareVersion,
    FlashReload,
    TouchInput,
    Mode,
    CurrentProfileLoaded,
    PanelState
}
public enum PedalPin
{
    Throttle,
    Brake,
    Clutch
}
public enum SensorType
{
    Hall,
    Pressure,
    Potentiometer
}
public enum SafetySliderSetting
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 of this enum matches no member.
    /// </summary>
    HandsOffSensitivity = 1,
    AutomaticCenteringStrength = 2,
    SafeMode = 3
}
public enum SteeringWheelButtonModes
{
    WhilePressing,
    Constant
}
public enum SteeringWheelClutchSetupVariations
{
    None,
    Both,
    Right,
    Left
}
public enum SteeringWheelColorMode
{
    Unpressed,
    Pressed
}
public enum WheelButtonType
{
    /// <summary>
    /// Button types carry explicit numbers 0 to 8, and NONE sits apart at 999, so adding a type
    /// does not collide with it.
    /// </summary>
    BUTTON = 0,
    ROTARY = 1,
    PADDLE = 2,
    ROCKERSWITCH = 3,
    PADDLEANALOG = 4,
    THUMBENCODER = 5,
    KINKYSWITCH = 6,
    PADDLEBUTTON = 7,
    HAT = 8,
    NONE = 999
}
public enum WheelbaseErrorTypes
{
    NONE
}
