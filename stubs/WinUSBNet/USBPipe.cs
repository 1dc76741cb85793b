// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
using System;

namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// A bulk pipe. Writes on the OUT pipe go to the device behind it; reads on the IN pipe
    /// return its replies in order, blocking until one comes or the device is closed.
    /// </summary>
    public class USBPipe
    {
        private readonly USBDevice _device;
        public bool IsIn { get; }
        public bool IsOut => !IsIn;

        internal USBPipe(USBDevice device, bool isIn)
        {
            _device = device;
            IsIn = isIn;
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            if (IsIn)
                throw new USBException("Cannot write to an IN pipe.");
            var data = new byte[length];
            Array.Copy(buffer, offset, data, 0, length);
            _device.Transfer(data);
        }

        /// <summary>
        /// Returns the number of bytes read; 0 once the device is closed.
        /// </summary>
        public int Read(byte[] buffer, int offset, int length)
        {
            if (IsOut)
                throw new USBException("Cannot read from an OUT pipe.");
            var reply = _device.TakeReply();
            if (reply == null)
                return 0;
            var count = Math.Min(length, reply.Length);
            Array.Copy(reply, 0, buffer, offset, count);
            return count;
        }
    }
}
