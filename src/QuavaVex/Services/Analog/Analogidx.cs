namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Indexes into a returned buffer: byte 0 holds the communication result, the reply payload
    /// starts after the report ID at byte 1.
    /// </summary>
    public enum Analogidx
    {
        AbsState = 0,
        HwID1 = 2,
        SimProfileID14 = 14
    }
}
