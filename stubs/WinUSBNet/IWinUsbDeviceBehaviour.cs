// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// The device side of a stand-in WinUSB device (a fake device or a test). It receives every
    /// transfer written to the OUT pipe and answers with the bytes the IN pipe reads next, or
    /// with null when the transfer has no reply.
    /// </summary>
    public interface IWinUsbDeviceBehaviour
    {
        string Manufacturer { get; }
        string Product { get; }
        byte[] Transfer(byte[] outData);
    }
}
