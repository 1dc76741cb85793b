namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Speed units.
    /// </summary>
    public enum Unit_Speed
    {
        KPH,
        MPH
    }
}
