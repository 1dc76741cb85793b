namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Where a pedal sits in the set, as the pedals report it per analog input
    /// (Get_Pedal_Position). The code only compares values, so none is named here.
    /// </summary>
    public enum PedalPosition : byte
    {
    }
}
