/*
 * Structs laid out for a memory-mapped file: a header with display size, LED counts, status flags
 * and six buffer addresses and sizes, and a full view that adds two display, two rev LED and two
 * flag LED byte buffers after it.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Has six members, as many as there are slots in BufferAddresses and BufferSizes.
/// </summary>
public enum MmfBufferIndexType
{
    DisplayBuffer1,
    DisplayBuffer2,
    RevLedBuffer1,
    RevLedBuffer2,
    FlagLedBuffer1,
    FlagLedBuffer2
}

/// <summary>
/// Declared unsafe because fixed-size buffers are allowed only in unsafe structs; structs without a
/// StructLayout attribute still use sequential layout, so field order is memory order.
/// </summary>
public unsafe struct SimHubMmfRaceHubData
{
    public int Version;
    public int DisplayX;
    public int DisplayY;
    public int RevLedCount;
    public int FlagLedCount;
    public SteeringWheelIdentifierMmf SteeringWheelIdentifier;
    public bool RaceHubIsReading;
    public bool DataInUseDisplay;
    public bool DataInUseLeds;
    /// <summary>
    /// Fixed buffers place six longs and six ints inline, giving the struct a constant size.
    /// </summary>
    public fixed long BufferAddresses[6];
    public fixed int BufferSizes[6];
}

/// <summary>
/// Matches the first three fields of SimHubMmfMeta, so it covers the header without the large byte
/// arrays.
/// </summary>
public struct SimHubMmfDataNoBuffer
{
    public SimHubMmfRaceHubData RaceHubData;
    public bool SimHubPresent;
    public uint FrameCount;
}

public struct SimHubMmfMeta
{
    public SimHubMmfRaceHubData RaceHubData;
    public bool SimHubPresent;
    public uint FrameCount;
    /// <summary>
    /// ByValArray with SizeConst marshals each array inline at a fixed length: 1,536,000 bytes per
    /// display buffer, 60 per rev LED buffer and 24 per flag LED buffer.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1536000)]
    public byte[] DisplayBuffer1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1536000)]
    public byte[] DisplayBuffer2;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
    public byte[] RevLedBuffer1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
    public byte[] RevLedBuffer2;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public byte[] FlagLedBuffer1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public byte[] FlagLedBuffer2;
}
