/*
 * Intermediate base for wheels on the H503 controller that adds no behaviour of its own and
 * forwards both constructor forms, direct HID and CAN host, to SimSportsSteeringWheel.
 */
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Base for wheels on the H503 controller; they get SteeringWheelCommunicationServiceH503.
    /// </summary>
    public abstract class SimSportsSteeringWheelH503 : SimSportsSteeringWheel
    {
        /// <summary>
        /// bufferSize is 64 when a subclass leaves it out.
        /// </summary>
        protected SimSportsSteeringWheelH503(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath,
            writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
        }

        protected SimSportsSteeringWheelH503(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }
    }
}
