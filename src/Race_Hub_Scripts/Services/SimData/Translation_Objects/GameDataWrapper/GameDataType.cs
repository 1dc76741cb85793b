namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// Type of a value as it is read from the sim data tables.
    /// </summary>
    public enum GameDataType
    {
        Unknown,
        Bool,
        Float,
        Double,
        Int,
        String,
        Time,
        CustomDouble,
        CustomInt
    }
}
