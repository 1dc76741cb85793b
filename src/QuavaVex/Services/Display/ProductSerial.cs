namespace QuavaVex.Services.Display
{
    /// <summary>
    /// The first byte of the display's reply to a serial number request: the echoed group byte
    /// (ServiceAndDataCommand.MISC_GROUPCOMMAND).
    /// </summary>
    public enum ProductSerial : byte
    {
        Get_Product_Serial = 0x51
    }
}
