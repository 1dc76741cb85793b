/// <summary>
/// Enumerations for display data: default setting groups, which dictionary a value comes from,
/// notification animation phases, normalization ranges, and how numbers are turned into text.
/// </summary>
public enum DisplayDefaultSettings
{
    SPEED,
    FUEL,
    PRESSURE,
    TEMPERATURE,
    TIME
}
public enum DictEnums
{
    /// <summary>
    /// DEFAULT is 0, so an unset DictEnums value reads as DEFAULT.
    /// </summary>
    DEFAULT,
    DRIVERDELTADICT,
    DRIVESINFODICT,
    DATADICT,
    DELTADICT
}
public enum LayoutNotificationStates
{
    START,
    HOLD,
    HOLDSNAP,
    RESUME,
    END,
    ALTSTART,
    ALTEND,
    NONE
}
public enum NormalizationType
{
    ZEROTOONE,
    MINUSONETOONE
}
public enum NumberToStringBehavior
{
    NONE,
    NODECIMALS,
    ONEDECIMAL,
    TWODECIMALS
}
public enum NumberToStringRounded
{
    NOTROUNDED,
    ROUNDED
}
/// <summary>
/// Values are explicit and out of declaration order, for example _0TO11 is 5 while _0TO10 is 11, so
/// a range is found by its number, not its position, and changing a number changes which range that
/// integer selects.
/// </summary>
public enum PresetNormalizationRange
{
    UINT8BIT = 0,
    UINT16BIT = 1,
    SINT8BIT = 2,
    SINT16BIT = 3,
    _0TO2 = 4,
    _0TO10 = 11,
    _0TO11 = 5,
    _0TO20 = 13,
    _0TO70 = 6,
    _0TO100 = 7,
    _0TO250 = 23,
    _0TO300 = 20,
    _0TO400 = 24,
    _0TO500 = 21,
    _0TO1000 = 8,
    _0TO4000 = 22,
    _0TO9500 = 9,
    _0TO10000 = 19,
    _100TO9500 = 17,
    _1TO100 = 16,
    _10TO100 = 14,
    _180TO1440 = 10,
    _180TO1890 = 18,
    _NEG30TO30 = 15,
    _NEG90TO90 = 12
}
