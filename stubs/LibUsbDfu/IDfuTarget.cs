// Stand-in for the memory of a device in DFU mode, written from the calls the project makes.
namespace LibUsbDfu
{
    public interface IDfuTarget
    {
        /// <summary>Writes data to the device's memory from address.</summary>
        void Download(ulong address, byte[] data);

        /// <summary>Ends the session: the device takes the written image into use.</summary>
        void Manifest();
    }
}
