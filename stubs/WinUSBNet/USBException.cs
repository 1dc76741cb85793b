// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
using System;

namespace MadWizard.WinUSBNet
{
    public class USBException : Exception
    {
        public USBException(string message) : base(message)
        {
        }
    }
}
