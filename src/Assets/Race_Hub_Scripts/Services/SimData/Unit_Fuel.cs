namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Fuel units.
    /// </summary>
    public enum Unit_Fuel
    {
        Liters,
        Gallons,
        Kilo,
        Unknown
    }
}
