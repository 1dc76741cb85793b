namespace ServicesAndManagers
{
    /// <summary>
    /// The blob folders AzureConnectionManager hands out: the program's own files and the device
    /// firmware.
    /// </summary>
    public enum AzurePaths
    {
        racehub,
        firmware
    }
}
