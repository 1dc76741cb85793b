/*
 * Enumerations and one version constant for the UI: button states and types, color style names,
 * display colors, color offsets and themes, content panels and sub-panels, dialogs, fades,
 * selectors, sliders, text sizes, tooltips and tweens.
 */
using System;

public static class MaterialUIVersion
{
    /// <summary>
    /// A const is copied into each referencing assembly when it compiles, so a new value reaches
    /// those assemblies only after they are rebuilt.
    /// </summary>
    public const string currentVersion = "0.2.61";
}
public enum ButtonState
{
    NORMAL,
    PRESSED,
    HIGHLIGHTED,
    SELECTED,
    DISABLED
}
public enum buttonType
{
    active,
    text
}
/// <summary>
/// Numbered implicitly in declaration order, so inserting a name in the middle shifts the numbers
/// of all names after it.
/// </summary>
public enum ColorStyleNames
{
    PRIMARY,
    PRIMARYBACKGROUND,
    PRIMARYTRANSPARENT,
    SECONDARY,
    SECONDARYBACKGROUND,
    SECONDARYTRANSPARENT,
    ACCENT,
    ACCENTBACKGROUND,
    TEXTNORMAL,
    TEXTHIGHLIGHT,
    TEXTSUBTLE,
    TEXTBLACK,
    BORDERNORMAL,
    BORDERSUBTLE,
    BORDERBLACK,
    BACKGROUND,
    BACKGROUNDSECONDARY,
    BORDERSURFACE,
    FULLTRANSPARENT,
    LEDDEFAULTORANGE,
    SLIDERGRADIENTDARK,
    SLIDERGRADIENTLIGHT,
    BSTRANSPARENT,
    INFONORMAL,
    INFOERRORMINOR,
    INFOERRORSEVERE,
    INFOCONFIRMATION,
    BACKGROUNDFADE,
    HALFPRIMARY,
    INFOCONFIRMATIONFADE
}
public enum ColorStyleNamesDisplay
{
    /// <summary>
    /// Explicit numbers 0 to 19 keep each display color's value fixed, and NONE sits apart at 999.
    /// </summary>
    NORMAL_OFFWHITE = 0,
    HIGHLIGHT_WHITE = 1,
    SUBTLE_GREY = 2,
    BOXBACKGROUND_DARKGREY = 3,
    WARNING_YELLOW = 4,
    POSITIVE_GREEN = 5,
    NEGATIVE_RED = 6,
    BESTOFALL_PURPLE = 7,
    COLORPOP1_LIGHTBLUE = 8,
    COLORPOP2_CYAN = 9,
    COLORPOP3_ORANGE = 10,
    COLORPOP4_BRIGHTGREEN = 11,
    PITLIMITER_BLUE = 12,
    SUBTLEDARK_MIDGREY = 13,
    SUBTLE_WARNING_YELLOW = 14,
    COLORPOP5_BLUE_MAGENTA = 15,
    TRANSPARENT = 16,
    PURE_BLACK = 17,
    SUBTLE_LIGHTBLUE = 18,
    SUBTLE_PURPLE = 19,
    NONE = 999
}
public enum ColorStyleOffsets
{
    NONE,
    BUTTONHOVEROFFSET,
    BUTTONCLICKOFFSET,
    BUTTONHOVEROFFSETLINEAR,
    BUTTONCLICKOFFSETLINEAR
}
/// <summary>
/// Numbering starts at 1, so the default value 0 matches no theme.
/// </summary>
public enum ColorStyleThemeType
{
    Calvelin = 1,
    Tellaza = 2,
    DorbeNix = 3
}
[Serializable]
public enum ContentPanelType
{
    /// <summary>
    /// Device panels use 0 to 6; the rest are set apart at 800 and 996 to 999, with NONE at 1000.
    /// </summary>
    DEVICEPEDAL = 0,
    DEVICEWHEELBASE = 1,
    DEVICESTEERINGWHEEL = 2,
    LEDCONFIG = 3,
    DISPLAY = 4,
    GEARSHIFTER = 5,
    HANDBRAKE = 6,
    DEVICEPEDALOLD = 800,
    SETTINGS = 996,
    DEVPLAYGROUND = 997,
    BRAKETRAINER = 998,
    DEBUG = 999,
    NONE = 1000
}
public enum DialogType
{
    Notification,
    Confirmation,
    UserAsk,
    EnterText,
    WarningUserAsk
}
public enum FadeType
{
    FadeIn,
    FadeOut
}
public enum LEDSelectorVariantType
{
    LEFT,
    CENTER,
    RIGHT,
    OFF
}
public enum PanelTypes
{
    /// <summary>
    /// Grouped by hundreds per area: 0s pedal, 100s wheelbase, 200s steering wheel, 300s settings,
    /// 400s dev playground; for example WheelFlagLights is 202.
    /// </summary>
    PedalShowroom = 0,
    PedalCalibration = 1,
    PedalMaps = 2,
    PedalLEDSettings = 3,
    PedalDebug = 4,
    WheelbaseCenterCalibration = 100,
    WheelbaseTorque = 101,
    WheelbaseLED = 102,
    WheelbaseSafety = 103,
    WheelbaseAudio = 104,
    WheelbaseDebug = 105,
    WheelButtonConfiguration = 200,
    WheelShiftLights = 201,
    WheelFlagLights = 202,
    WheelDebug = 203,
    WheelDebugSimData = 204,
    SettingsGeneral = 300,
    SettingsGameSetup = 301,
    SettingsUpgradeDevice = 302,
    SettingsInfo = 303,
    DevPlaygroundSliders = 400,
    DevPlaygroundDropdown = 401,
    DevPlaygroundButtons = 402,
    DevPlaygroundColors = 403,
    DevPlaygroundDisplay = 404,
    DevPlaygroundDialogs = 405,
    DevPlaygroundLedRender = 406,
    DevPlaygroundGameDataTest = 407
}
public enum PedalPanels
{
    SHOWROOM,
    CALIBRATION,
    PEDAL_MAPS,
    DEBUG
}
public enum RadioButtonState
{
    /// <summary>
    /// ON is 0, so an unset RadioButtonState reads as ON.
    /// </summary>
    ON,
    OFF
}
public enum RadioButtonTextPosition
{
    LEFT,
    RIGHT,
    OFF
}
public enum SelectorIndicatorIdentifierInput
{
    /// <summary>
    /// NONE is -1 rather than 0, because 0 belongs to POSITION0.
    /// </summary>
    NONE = -1,
    /// <summary>
    /// Buttons use 100s, the eight directions 200 to 207, turning 300s and analog 400.
    /// </summary>
    BUTTON = 100,
    BUTTON2 = 101,
    UP = 200,
    RIGHT = 201,
    DOWN = 202,
    LEFT = 203,
    UP_RIGHT = 204,
    DOWN_RIGHT = 205,
    UP_LEFT = 206,
    DOWN_LEFT = 207,
    TURNRIGHT = 300,
    TURNLEFT = 301,
    /// <summary>
    /// Positions are declared last but numbered 0 to 11, so the default value of this enum is
    /// POSITION0, not NONE.
    /// </summary>
    POSITION0 = 0,
    POSITION1 = 1,
    POSITION2 = 2,
    POSITION3 = 3,
    POSITION4 = 4,
    POSITION5 = 5,
    POSITION6 = 6,
    POSITION7 = 7,
    POSITION8 = 8,
    POSITION9 = 9,
    POSITION10 = 10,
    POSITION11 = 11,
    ANALOG = 400
}
public enum SettingExplainerInputType
{
    SLIDER,
    TOGGLEBUTTON,
    DROPDOWN
}
public enum ShiftLightDropdownSettings
{
    LEFTTORIGHT,
    CENTERTOSIDE,
    SIDETOCENTER,
    SIMHUB
}
public enum SliderHandleType
{
    STANDARD,
    SQUARE,
    ARROWUPORLEFT,
    ARROWDOWNORRIGHT,
    ARROWBOTH
}
public enum TextBaseType
{
    /// <summary>
    /// TextTitleType puts BIG first, so the same name differs in number between the two enums: XXL
    /// is 0 here and 1 in TextTitleType.
    /// </summary>
    XXL,
    XL,
    L,
    M,
    S,
    XS
}
public enum TextTitleType
{
    BIG,
    XXL,
    XL,
    L,
    M,
    S,
    XS
}
public enum ToolTipBehavior
{
    /// <summary>
    /// The only member, so every value of this enum that is in range is DEFAULT.
    /// </summary>
    DEFAULT
}
public enum TweenSelectorOperatorType
{
    NONE,
    POSITIONOFFSET,
    POSITIONTARGET,
    ROTATION,
    SCALE,
    RECT2RECT,
    FADE
}
public enum TweenType
{
    /// <summary>
    /// NONE is 0, so an unset tween type means no tween; CUSTOM is last at 10.
    /// </summary>
    NONE,
    LINEAR,
    EXPONENTIAL,
    LOGARITHMIC,
    SIGMOID,
    EASEINEASEOUT,
    BLINK,
    EXPONENTIALSPLIT,
    ROTATIONAL,
    ROTATIONALSPLIT,
    CUSTOM
}
public enum WheelbasePanelMenuType
{
    /// <summary>
    /// Numbered implicitly in declaration order, so Debug is 5.
    /// </summary>
    CenterCalibration,
    Torque,
    LED,
    Safety,
    Notifications,
    Debug
}
