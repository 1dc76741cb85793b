// Stand-in for a HID device behind Windows' device API, written from the calls the project makes.
namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A device that Win32Native lists and opens: it takes the reports written to it and hands out
    /// the ones it has to send.
    /// </summary>
    public interface IFakeHidDevice
    {
        /// <summary>Takes one report of count bytes; false when the device cannot take it.</summary>
        bool Write(byte[] buffer, uint count);

        /// <summary>Fills up to count bytes of buffer from offset 1 with the next report; false on a read error.</summary>
        bool Read(byte[] buffer, uint count, out uint bytesRead);
    }
}
