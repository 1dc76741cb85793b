/*
 * Sends LED colors to a sim device over USB and reads them back. Each public call hands a closure
 * to the device's USB communicator instead of sending at once, so its work runs when the queue
 * reaches it. SetRGB and GetRGB exchange one color with a pedal and keep it in device.RGB.
 * SetAllLedsWithAction sends pedal LEDs by copying the LedMediatorPedals buffer into device.Leds
 * and streaming it in packets of ledsPerPacket LEDs; other device types go to
 * SetColorOnHandbrakeShifter.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.Utils;
using QuavaVex.Utils.Constants;
using Mediators.LedRendering;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using UnityEngine;
using Color = System.Drawing.Color;
using ErrorInformer = QuavaVex.Services.ErrorInformer;
using LEDUtilPIC = QuavaVex.Utils.LEDUtilPIC;

public partial class LEDService
{
    readonly DeviceUsbCommunicatorAsync deviceUsbCommunicator;
    readonly SimSportsDevice device;
    SimDeviceType deviceType;
    /// <summary>
    /// Bytes taken from a HiCan payload before any LED data; used only to size ledsPerPacket.
    /// </summary>
    static readonly int LedHeaderSize = 2;
    /// <summary>
    /// The default fits the 64-byte packet built in SetArgbColorsSequential: 5 header bytes plus 19
    /// × 3 color bytes is 62 bytes.
    /// </summary>
    readonly int ledsPerPacket = 19;

    public LEDService(DeviceUsbCommunicatorAsync deviceUsbCommunicator, SimSportsDevice device)
    {
        this.deviceUsbCommunicator = deviceUsbCommunicator;
        this.device = device;
        this.deviceType = device.GetSupportedDeviceType();

        if (device.UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
        {
            int structLenght = Marshal.SizeOf<COLOR_LED_STRUCT_NO_INTENSITY_TYPE>();
            int maxBytesSent = deviceUsbCommunicator.PayloadSize - LedHeaderSize;
            // Integer division drops any partial LED. For example, a 64-byte payload and a 3-byte
            // struct would give (64 − 2) / 3 = 20 LEDs per packet.
            ledsPerPacket = maxBytesSent / structLenght;
        }
    }

    public void SetRGB(Color color, bool compensateColor = true, bool onlySaveRGB = false)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // no led layout - no leds :)
            if (deviceType == SimDeviceType.Pedal && ((SimSportsPedal)device).ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutNone)
                return;

            // The color is converted to a Unity color, corrected for the LEDs and converted back.
            // With this flag on, device.RGB stores the corrected color, not the one passed in.
            if (compensateColor)
            {
                UnityEngine.Color unityColor = ConverterUtil.ConvertSystemColorToUnityColor(color); // convert to unity
                unityColor = ColorUnityColorToLEDConversionUtil.GetLEDColor(unityColor); // compensate
                color = ConverterUtil.ConvertUnityColorToSystemColor(unityColor); // convert back
            }

            // Only pedals are sent anything. For other device types the queued action ends after
            // the optional color correction.
            if (deviceType == SimDeviceType.Pedal)
            {
                // onlySaveRGB goes into the package as 1 or 0. The reply carries the color's R, G
                // and B in bytes 2, 3 and 4.
                byte[] data = deviceUsbCommunicator.SendDataWithReturn(LEDUtilPIC.CreateSetRGBDataPackage(color, onlySaveRGB ? 1 : 0));
                if (data == null)
                {
                    ErrorInformer.AddMessageWithTrace("Pedal RGB was not set - didn't get return message", Environment.StackTrace);
                    return;
                }
                bool success = Color.FromArgb(data[2], data[3], data[4]).Equals(color);

                if (deviceType == SimDeviceType.Pedal)
                    device.RGB = color;
            }
        });
    }

    public void GetRGB()
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // no led layout - no leds :)
            if (deviceType == SimDeviceType.Pedal && ((SimSportsPedal)device).ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutNone)
                return;

            // Reads the reply's bytes 2 to 4 as R, G and B. A null reply is logged and leaves
            // device.RGB unchanged.
            byte[] data = deviceUsbCommunicator.SendDataWithReturn(LEDUtilPIC.CreateGetRGBBrightnessDataPackage());
            if (data == null)
            {
                ErrorInformer.AddMessageWithTrace(device.GetDeviceName() + " RGB was not read - didn't get return message", Environment.StackTrace);
                return;
            }
            Color foundColor = Color.FromArgb(data[2], data[3], data[4]);

            device.RGB = foundColor;
        });
    }

    public void SetAllLedsWithAction(bool useReplacementQueue = true)
    {
        void Action()
        {
            if (deviceType == SimDeviceType.Pedal)
                SetArgbColorsSequential();
            else
                SetColorOnHandbrakeShifter();
        }

        // Chooses between the communicator's SendAllLeds path and the ordinary queue. The action
        // itself is the same either way.
        if (useReplacementQueue)
            deviceUsbCommunicator.SendAllLeds(Action);
        else
            deviceUsbCommunicator.AddToQueue(Action);
    }

    /// <summary>
    /// Copies the mediator's buffer into device.Leds, then sends the LEDs in chunks. Each chunk
    /// carries a count, a start offset and corrected RGB triples. The buffer's isBeingTransmitted
    /// flag is cleared on every exit path.
    /// </summary>
    void SetArgbColorsSequential()
    {
        int ledCount = device.Leds.Count;
        int ledsTransmitted = 0;

        byte[] data = new byte[64];
        data[0] = (byte)DeviceCollection.General;

        data[1] = (byte)LedGroupSubFunction.SetArgbColorsSequential; // Set ARGB colors

        LedColorBuffer ledColorBuffer = LedMediatorPedals.GetBufferForTransmission();
        var bufferForTransmission = ledColorBuffer.GetBuffer();
        
        // Copies by index, so the buffer must not hold more entries than device.Leds. LEDs beyond
        // the buffer keep their earlier colors.
        for (int i = 0; i < bufferForTransmission.Count; i++)
        {
            SimDeviceLed simLed = bufferForTransmission[i];
            device.Leds[i] = simLed;
        }

        // With 45 LEDs and 19 per packet, the loop sends 19 LEDs at offset 0, 19 at offset 19, and
        // 7 at offset 38.
        while (ledsTransmitted < ledCount)
        {
            int ledsRemaining = ledCount - ledsTransmitted;
            int ledsToTransmit = ledsRemaining >= ledsPerPacket ? ledsPerPacket : ledsRemaining;
            
            data[2] = (byte)(ledsToTransmit & 0xFF);
            data[3] = (byte)((byte)ledsTransmitted >> 8);   // starting led offset high byte
            data[4] = (byte)((byte)ledsTransmitted & 0xFF); // starting led offset low byte
            
            // LED k of a chunk takes bytes 5+3k to 7+3k. With 19 LEDs the last byte written is
            // index 61. The array is reused, so a shorter final chunk leaves earlier bytes beyond
            // its end.
            for (int currentLed = 0; currentLed < ledsToTransmit; ++currentLed)
            {
                Color convertedColor = ConverterUtil.ConvertUnityColorToSystemColor(
                    ColorUnityColorToLEDConversionUtil.GetLEDColor(device.Leds[currentLed + ledsTransmitted].Color));
                data[5 + currentLed * 3] = convertedColor.R;
                data[6 + currentLed * 3] = convertedColor.G;
                data[7 + currentLed * 3] = convertedColor.B;
            }

            // On the first failed send the loop stops. LEDs after that chunk are not sent in this
            // call.
            bool success = deviceUsbCommunicator.SendDataNoRead(data);
            if (!success)
            {
                ErrorInformer.AddMessageWithTrace("Pedal LED colors were not set successfully - breaking..", Environment.StackTrace);
                ledColorBuffer.isBeingTransmitted = false;
                break;
            }

            ledsTransmitted += ledsToTransmit;
        }

        ledColorBuffer.isBeingTransmitted = false;
    }
}
