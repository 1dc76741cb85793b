namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// Where the RPM lights take their limits from: the user's colours and limits (Color), the
    /// shift light preset (Preset) or the running sim's shift point (SimControl).
    /// </summary>
    public enum RpmLedControlMode
    {
        Color,
        Preset,
        SimControl
    }
}
