using System.Runtime.InteropServices;

/// <summary>
/// The connected wheel as told to SimHub in the shared header: its class, wheel type and whether
/// it has a display.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SteeringWheelIdentifierMmf
{
    public int DeviceClass;
    public int WheelType;
    public bool HasDisplay;
}
