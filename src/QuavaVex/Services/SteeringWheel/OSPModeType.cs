namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// Optimal shift point signal; any mode but Off makes the RPM lights blink at the shift point.
    /// </summary>
    public enum OSPModeType
    {
        Off
    }
}
