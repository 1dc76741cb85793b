/*
 * Sends the colours in the handbrake's or shifter's LED buffer to the device in 64-byte packets of
 * up to ledsPerPacket LEDs each, stopping at the first send that fails. Each colour sent is also
 * stored in device.Leds.
 */
using System;
using Mediators.LedRendering;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices;
using QuavaVex.Utils.Constants;
using Color = System.Drawing.Color;

public partial class LEDService
{
    /// <summary>
    /// Sends the handbrake's or shifter's LED mediator buffer to the device in the same sequential
    /// packets as the pedals' colours, ledsPerPacket LEDs per packet.
    /// </summary>
    void SetColorOnHandbrakeShifter()
    {
        // Any device type other than Handbrake uses the shifter's buffer.
        LedColorBuffer ledColorBuffer = deviceType == SimDeviceType.Handbrake
            ? LedMediatorHandbrake.GetBufferForTransmission()
            : LedMediatorShifter.GetBufferForTransmission();
        var leds = ledColorBuffer.GetBuffer();

        // Five header bytes plus three bytes per LED must fit in 64 bytes, so ledsPerPacket can be
        // at most 19.
        byte[] data = new byte[64];
        data[0] = (byte)DeviceCollection.General;
        data[1] = (byte)LedGroupSubFunction.SetArgbColorsSequential;

        // With 25 LEDs and ledsPerPacket 10, three packets go out, starting at LEDs 0, 10 and 20
        // and holding 10, 10 and 5 LEDs.
        for (int first = 0; first < leds.Count; first += ledsPerPacket)
        {
            int count = Math.Min(ledsPerPacket, leds.Count - first);
            data[2] = (byte)count;
            // The index of the packet's first LED is sent high byte first in bytes 3 and 4.
            data[3] = (byte)(first >> 8);
            data[4] = (byte)(first & 0xFF);
            for (int i = 0; i < count; i++)
            {
                device.Leds[first + i] = leds[first + i];
                Color color = ConverterUtil.ConvertUnityColorToSystemColor(
                    ColorUnityColorToLEDConversionUtil.GetLEDColor(leds[first + i].Color));
                data[5 + i * 3] = color.R;
                data[6 + i * 3] = color.G;
                data[7 + i * 3] = color.B;
            }

            if (!deviceUsbCommunicator.SendDataNoRead(data))
            {
                ErrorInformer.AddMessageWithTrace(device.GetDeviceName() + " LED colors were not set successfully - breaking..", Environment.StackTrace);
                break;
            }
        }

        // The flag is cleared even after a failed send.
        ledColorBuffer.isBeingTransmitted = false;
    }
}
