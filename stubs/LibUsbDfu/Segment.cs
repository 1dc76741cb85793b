// Stand-in for DeviceProgramming's memory segment, written from the calls the project makes.
namespace DeviceProgramming.Memory
{
    public class Segment
    {
        public ulong StartAddress { get; }
        public byte[] Data { get; }
        public ulong EndAddress => StartAddress + (ulong)Data.Length;

        public Segment(ulong startAddress, byte[] data)
        {
            StartAddress = startAddress;
            Data = data;
        }
    }
}
