/*
 * Event payload reporting a device's firmware update state together with the device's identifier
 * and a hash id; all three fields are readonly and set once in the constructor.
 */
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.SoftwareUpdate;

namespace Race_Hub_Scripts.Events
{
    public class DeviceFirmwareUpdateStateChangedArgs
    {
        public readonly SimSportsDeviceIdentifier DeviceIdentifier;
        public readonly UpdateState UpdateState;
        public readonly int hashId;

        public DeviceFirmwareUpdateStateChangedArgs(SimSportsDeviceIdentifier deviceIdentifier, UpdateState updateState, int hashId)
        {
            DeviceIdentifier = deviceIdentifier;
            UpdateState = updateState;
            // The parameter shares the field's name, so the field is reached through this.
            this.hashId = hashId;
        }
    }
}
