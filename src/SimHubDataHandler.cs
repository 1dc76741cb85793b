using System;
using System.IO.MemoryMappedFiles;

/// <summary>
/// The program's side of the memory shared with SimHub: a SimHubMmfDataNoBuffer header followed by
/// the six buffers of MmfBufferIndexType, two of each kind, whose offsets from the start of the
/// map and sizes the header holds. SimHub writes the buffers, alternating by frame, and reports
/// itself present; the program says whether it uses the LED data and when it is reading.
/// </summary>
public static unsafe class SimHubDataHandler
{
    private const string MapName = "RaceHubSimHubData";
    private const int DisplayX = 800;
    private const int DisplayY = 480;
    private const int RevLedCount = 15;
    private const int FlagLedCount = 6;

    private static MemoryMappedFile memoryMappedFile;
    private static MemoryMappedViewAccessor accessor;
    private static byte* mapStart;
    private static int bufferSelect;

    public static bool MemoryMappedFileOpen => accessor != null;

    public static bool SimHubPresent => MemoryMappedFileOpen && Header->SimHubPresent;

    private static SimHubMmfDataNoBuffer* Header => (SimHubMmfDataNoBuffer*)mapStart;

    /// <summary>
    /// Opens the map on first use and tells SimHub whether its LED data is in use.
    /// </summary>
    public static void SetLedDataUsageState(bool inUse)
    {
        if (!MemoryMappedFileOpen)
        {
            Open();
        }

        Header->RaceHubData.DataInUseLeds = inUse;
    }

    public static void SetReadingState()
    {
        Header->RaceHubData.RaceHubIsReading = true;
    }

    public static void UnsetReadingState()
    {
        Header->RaceHubData.RaceHubIsReading = false;
    }

    /// <summary>
    /// Picks the buffer SimHub finished last: the first of each pair on even frames, the second
    /// on odd ones.
    /// </summary>
    public static void GetBufferSelect()
    {
        bufferSelect = (int)(Header->FrameCount & 1);
    }

    public static IntPtr GetPointerToRevData()
    {
        return GetBufferPointer(MmfBufferIndexType.RevLedBuffer1);
    }

    public static IntPtr GetPointerToFlagData()
    {
        return GetBufferPointer(MmfBufferIndexType.FlagLedBuffer1);
    }

    private static IntPtr GetBufferPointer(MmfBufferIndexType first)
    {
        return (IntPtr)(mapStart + Header->RaceHubData.BufferAddresses[(int)first + bufferSelect]);
    }

    private static void Open()
    {
        int[] sizes =
        {
            DisplayX * DisplayY * 4, DisplayX * DisplayY * 4,
            RevLedCount * 4, RevLedCount * 4,
            FlagLedCount * 4, FlagLedCount * 4
        };
        long offset = sizeof(SimHubMmfDataNoBuffer);
        long mapSize = offset;
        foreach (int size in sizes)
        {
            mapSize += size;
        }

        memoryMappedFile = MemoryMappedFile.CreateOrOpen(MapName, mapSize);
        accessor = memoryMappedFile.CreateViewAccessor(0, mapSize);
        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref mapStart);

        SimHubMmfRaceHubData* raceHubData = &Header->RaceHubData;
        raceHubData->Version = 1;
        raceHubData->DisplayX = DisplayX;
        raceHubData->DisplayY = DisplayY;
        raceHubData->RevLedCount = RevLedCount;
        raceHubData->FlagLedCount = FlagLedCount;
        for (int i = 0; i < sizes.Length; i++)
        {
            raceHubData->BufferAddresses[i] = offset;
            raceHubData->BufferSizes[i] = sizes[i];
            offset += sizes[i];
        }
    }
}
