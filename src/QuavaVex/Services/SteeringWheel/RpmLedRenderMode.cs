namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// Direct switches an RPM light on at its limit; Smooth fades it in from the limit below.
    /// </summary>
    public enum RpmLedRenderMode
    {
        Direct,
        Smooth
    }
}
