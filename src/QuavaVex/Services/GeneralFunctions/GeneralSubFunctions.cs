namespace QuavaVex.Services.GeneralFunctions
{
    /// <summary>
    /// The group command of a USB_COMMAND_HEADER_TYPE sent on the General collection.
    /// </summary>
    public enum GeneralSubFunctions : byte
    {
        GetFirmwareVersion = 0x02,
        EnterBootloader = 0x04
    }
}
