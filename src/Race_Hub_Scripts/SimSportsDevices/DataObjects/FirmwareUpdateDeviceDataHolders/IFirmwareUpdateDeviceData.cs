using System;
using System.Collections;
using QuavaVex.SimSportsDevices.Devices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareUpdateDeviceDataHolders
{
    /// <summary>
    /// A device's settings kept across a firmware update: read before the update, exported to
    /// files, and written back to the same device once it is up again.
    /// </summary>
    public interface IFirmwareUpdateDeviceData
    {
        void GetDataFromDevice(SimSportsDevice device);
        void ExportDeviceData(SimSportsDevice device);
        IEnumerator CO_ApplyDataToDevice(SimSportsDevice device, string inputLockerText, string errorDialogTitle, string errorDialogText, Action<bool> successCallback);
        bool DeviceIdsMatch(SimSportsDevice device, bool suppressWarnings = false);
        bool DeviceDataIsDifferent(SimSportsDevice device);
    }
}
