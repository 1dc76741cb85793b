namespace QuavaVex.Services
{
    /// <summary>
    /// H-pattern or sequential shifting. The order matches the mode radio buttons and the byte
    /// the device stores.
    /// </summary>
    public enum ShifterInputModes : byte
    {
        HPattern = 0,
        Sequential = 1
    }
}
