namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Where a car is in relation to the pits. The F1 pit status byte casts to it (0 none,
    /// 1 pitting, 2 in the pit area).
    /// </summary>
    public enum PitState
    {
        None,
        Box,
        FastLane,
        Garage
    }
}
