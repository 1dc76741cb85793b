// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// One interface of a device with its first bulk IN and OUT pipes.
    /// </summary>
    public class USBInterface
    {
        public USBPipe InPipe { get; }
        public USBPipe OutPipe { get; }

        internal USBInterface(USBPipe inPipe, USBPipe outPipe)
        {
            InPipe = inPipe;
            OutPipe = outPipe;
        }
    }
}
