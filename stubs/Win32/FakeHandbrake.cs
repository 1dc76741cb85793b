// Stand-in for a Forte handbrake (a device), written from the commands the project sends.
using System;
using System.Linq;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A Forte handbrake (VID 0x2433, PID 0xF501, interface 2): one pin and a byte of buttons,
    /// whose gamepad report is id 1, the buttons, then the input little-endian. It answers the
    /// commands of FakeAnalogDevice.
    /// </summary>
    public class FakeHandbrake : FakeAnalogDevice
    {
        public FakeHandbrake(string serialNumber) : this(serialNumber, 0xF501)
        {
        }

        protected FakeHandbrake(string serialNumber, ushort productId) : base(serialNumber, productId, 1)
        {
        }

        /// <summary>The buttons of the gamepad report, a bit each.</summary>
        public byte Buttons { get; set; }

        protected override byte[] GamepadReport() => new byte[] { 1, Buttons }.Concat(BitConverter.GetBytes(Pin(0).Input)).ToArray();
    }
}
