using System;
using System.Runtime.InteropServices;
using QuavaVex.SimSportsDevices.Devices.Wheel;

namespace QuavaVex.Services
{
    /// <summary>
    /// The status request and the LED path of wheels on a plain HID connection.
    /// </summary>
    public partial class SteeringWheelCommunicationService
    {
        /// <summary>
        /// The status is the LED control state and the mode of each rotary, read back from the
        /// wheel so a change made on the wheel itself shows up.
        /// </summary>
        private void GetStatusPacket()
        {
            if (aac == null) return;

            GetLedOverallState();
            for (int i = 0; i < aac.HIODevice.AbsoluteEncoders.Count; i++)
            {
                GetAbsoluteRotaryMode(i);
            }
        }

        /// <summary>
        /// HID wheels take the same LED sequence commands as HiCan wheels, in 64-byte chunks; the
        /// chunk buffers are set up on first use.
        /// </summary>
        private void SetAllLedColorsOnWheel()
        {
            if (ledColorStructs == null)
            {
                int ledColorStructSize = Marshal.SizeOf<COLOR_LED_STRUCT_NO_INTENSITY_TYPE>();
                ledColorStructs = new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[Math.Min(aac.LedCountUsed, (deviceUsbCommunicator.PayloadSize - 4) / ledColorStructSize)];
                ledColorStructsSize = ledColorStructs.Length * ledColorStructSize;
                ledCommand = new USB_SET_LED_COMMAND_TYPE
                {
                    UsbCollection = 2,
                    UsbGroupCommand = 2 | 0x50,
                    UsbLedCommand = 3 | 0x10
                };
            }

            SetAllLedColorsOnWheelHiCan();
        }
    }
}
