/*
 * Base for wheels with a display that reuses SimSportsSteeringWheel's construction unchanged and
 * only retypes the communication service.
 */
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SteeringWheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Base for wheels with a display; the display device pairs itself with the wheel.
    /// </summary>
    public abstract class SimSportsSteeringWheelWithDisplay : SimSportsSteeringWheel
    {
        /// <summary>
        /// Hides the base property with a cast of the same communicationService field: an unset
        /// field gives null, and a service of another type throws InvalidCastException.
        /// </summary>
        public new SteeringWheelWithDisplayCommunicationService CommunicationService =>
            (SteeringWheelWithDisplayCommunicationService) communicationService;

        protected SimSportsSteeringWheelWithDisplay(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath,
            writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
        }

        protected SimSportsSteeringWheelWithDisplay(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }
    }
}
