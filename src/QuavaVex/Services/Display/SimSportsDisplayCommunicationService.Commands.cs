using System;
using QuavaVex.SimSportsDevices.Devices.Display;

namespace QuavaVex.Services.Display
{
    /// <summary>
    /// The display's settings commands: brightness, backlight, touch input and the LED command.
    /// Each sends a DisplayUsbCommand; the reply echoes the command, then its data.
    /// </summary>
    public partial class SimSportsDisplayCommunicationService
    {
        private void ClearUsbCommand()
        {
            _usbCommand = default;
            _usbCommandReturn = default;
        }

        private void GetDisplayBrightness()
        {
            SendBrightnessCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_BRIGHTNESS, 0);
        }

        /// <summary>Sets the brightness (0 to 1000); the display answers with the brightness it took.</summary>
        private void SetDisplayBrightness(ushort value)
        {
            SendBrightnessCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_SET_BRIGHTNESS, value);
        }

        /// <summary>Turns the backlight on or off; the display answers with its brightness.</summary>
        private void SetDisplayBacklightState(bool on)
        {
            if (SendBrightnessCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_SET_BACKLIGHT, (ushort)(on ? 1 : 0)))
            {
                _display.SetBacklightState(on);
            }
        }

        private bool SendBrightnessCommand(DisplayUsbCommandType command, ushort value)
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = command;
            _usbCommand.Value = value;

            _returnBuffer = _deviceCommunicator.SendDataWithReturn(StructUtil.Serialize(_usbCommand, 0), command, 3);
            if (!ValidateReturnBuffer(command))
            {
                return false;
            }

            // The brightness follows the echoed command, low byte first.
            _display.SetBrightness(BitConverter.ToUInt16(_returnBuffer, 2));
            return true;
        }

        private void GetDisplayTouchInput()
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_TOUCH;

            _returnBuffer = _deviceCommunicator.SendDataWithReturn(StructUtil.Serialize(_usbCommand, 0), DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_TOUCH, 3);
            if (!ValidateReturnBuffer(_usbCommand.UsbCommand))
            {
                return;
            }

            _display.ParseStatusResponse(StructUtil.Deserialize<USB_DISPLAY_STATUS_TYPE>(_returnBuffer, 1));
        }

        private void SetAllLeds()
        {
            if (_deviceCommunicator.SendDataNoRead(StructUtil.Serialize(_ledTransmitCommand, 0)))
            {
                timeLastLedTransmission = DateTime.Now;
            }
        }
    }
}
