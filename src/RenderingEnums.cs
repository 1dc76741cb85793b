/// <summary>
/// Identifiers for render-to-texture cameras, window show commands, graphics modes, render methods,
/// window modes and LED rainbow patterns.
/// </summary>
public enum CameraRendererCameraIdentifier
{
    /// <summary>
    /// Camera ids are grouped by range: 0 and 1 for the 3D views, 100 to 124 for devices, 200 for
    /// the display.
    /// </summary>
    RTT3D = 0,
    RTT3DEffects = 1,
    RTTPedals = 100,
    RTTWheel = 110,
    RTTWheelbaseTop = 120,
    RTTWheelbaseLeft = 121,
    RTTWheelbaseRight = 122,
    RTTShifter = 123,
    RTTHandbrake = 124,
    RTTDisplay = 200
}
public enum CmdShow
{
    Hide = 0,
    ShowNormal = 1,
    ShowMinimized = 2,
    ShowMaximized = 3,
    ShowNormalDontActivate = 4,
    Show = 5,
    Minimize = 6,
    ShowMinimizedDontActivate = 7,
    ShowDontActivate = 8,
    Restore = 9,
    ShowDefault = 10,
    ForceMinimize = 11
}
public enum GraphicsMode
{
    /// <summary>
    /// Members are numbered in declaration order, so lowestImpact is 3 even though it is the
    /// mildest mode by name.
    /// </summary>
    lowImpact,
    normal,
    offscreen,
    lowestImpact
}
public enum RenderMethod
{
    TICK,
    SYNC
}
public enum WindowMode
{
    MINIMIZED,
    NORMAL,
    MAXIMIZED,
    NONE
}
public enum LedModes
{
    SequentialRainbow,
    RadialRainbow,
    LenghtwiseRainbow
}
