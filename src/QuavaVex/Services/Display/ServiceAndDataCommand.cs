namespace QuavaVex.Services.Display
{
    /// <summary>The display's service and data commands: the group byte, then the command.</summary>
    public enum ServiceAndDataCommand : byte
    {
        Get_Product_Serial = 0x10,
        MISC_GROUPCOMMAND = 0x51
    }
}
