namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// Fixed values shared by the device classes.
    /// </summary>
    public static class DeviceConstants
    {
        /// <summary>
        /// The USB vendor id of the Calvelin devices (0x2433).
        /// </summary>
        public const int UsbVendorIdCalvelin = 0x2433;
    }
}
