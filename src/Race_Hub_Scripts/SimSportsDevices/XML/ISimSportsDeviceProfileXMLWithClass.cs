namespace Race_Hub_Scripts.SimSportsDevices.XML
{
    /// <summary>
    /// A device profile that also records the device class and manufacturer it was made for.
    /// </summary>
    public interface ISimSportsDeviceProfileXMLWithClass : ISimSportsDeviceProfileXML
    {
    }
}
