namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Pressure units.
    /// </summary>
    public enum Unit_Pressure
    {
        Bar,
        PSI,
        kPa
    }
}
