namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// The USB revision a device connects with.
    /// </summary>
    public enum UsbRevisionType
    {
        USB2_0
    }
}
