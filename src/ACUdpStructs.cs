using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Pack = 1 gives 12 bytes, which is the sizeof value the handler sends.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ACUdpHandshaker
{
    public int Identifier; /* program identifier - 1 for A assetto monitor */
    public int Version; /* version of the operation - 1 */
    public int OperationId; /* operation id = [ 0 = HANDSHAKE, 1 = SUBSCRIBE_UPDATE, 2 = SUBSCRIBE_SPOT, 3 = DISMISS, 4 = GET_CAR_INFO ] */
};

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ACUdpHandshakerResponse
{
    public uint ServerSendingFrequencyHz;
    public uint ServerListeningPort;
    /// <summary>
    /// These sizes limit how much of each 64-byte array the helper properties decode.
    /// </summary>
    public ushort CarNameSize; /* size of carName string */
    public ushort DriverNameSize; /* size of driverName string */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] CarNameBytes;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] DriverNameBytes;
    public uint Identifier;
    public uint Version;
    public uint OperationId; /* operation id = [ 0 = HANDSHAKE, 1 = SUBSCRIBE_UPDATE, 2 = SUBSCRIBE_SPOT, 3 = DISMISS, 4 = GET_CAR_INFO ] */

    // Helper properties to convert bytes to strings
    public string CarName => Encoding.UTF8.GetString(CarNameBytes, 0, CarNameSize);
    public string DriverName => Encoding.UTF8.GetString(DriverNameBytes, 0, DriverNameSize);
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public struct ACUdpCarInfo
{
    /// <summary>
    /// With CharSet.Ansi this marshals as one byte, which is why the handler compares it to 97.
    /// </summary>
    public char Identifier;                 // rtcarInfo - 'a' for car info packets
    public int Size;
    public float Speed;
    public uint EngineRpm;                  // Engine RPM
    public byte CurrentGear;               // 0 = R, 1 = N, 2+ = Drive
    public bool IsDetailed;                // driver's name is set only for some games
    public Int16 CarLeaderboardPosition;    // Car position in the whole field
    public Int16 CarRealTimeLeaderboardPosition; // Based off track distance, updated more frequently
    public Int16 LapCount;                  // Current lap count
    public bool IsInPitlane;                // True if in the pit lane
    public bool IsInPit;                    // True if in the pit box
    public bool IsEngineLimiterOn;          // True if the speed limiter is on
    public bool IsTcInAction;               // Slip Control
    public bool IsAbsInAction;              // True if ABS is active right now
    public bool IsGas;                      // True if throttle is pressed
    public bool IsBrake;                    // True if brake is pressed
    public bool IsClutch;                   // True if clutch is pressed

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string DriverName;              // max size 64 characters

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string CarModel;                // max size 64 characters

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string CarSkin;                 // max size 64 characters
};
