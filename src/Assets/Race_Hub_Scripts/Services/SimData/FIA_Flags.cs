namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Race flags; Max is no flag.
    /// </summary>
    public enum FIA_Flags
    {
        GreenFlag,
        YellowFlag,
        DoubleYellow,
        BlueFlag,
        WhiteFlag,
        RedFlag,
        BlackFlag,
        ChequeredFlag,
        SafetyCar,
        VSC,
        Max
    }
}
