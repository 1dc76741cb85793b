namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>The kind of panel a display reports; Error when the report could not be read.</summary>
    public enum DisplayTypeType
    {
        Unknown,
        Error
    }
}
