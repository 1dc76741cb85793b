namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// The brand a device is sold under.
    /// </summary>
    public enum SimDeviceManufacturer
    {
        Calvelin,
        DorbeNix
    }
}
