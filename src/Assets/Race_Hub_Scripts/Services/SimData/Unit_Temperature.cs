namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Temperature units.
    /// </summary>
    public enum Unit_Temperature
    {
        Celsius,
        Fahrenheit,
        Kelvin
    }
}
