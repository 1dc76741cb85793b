namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// What byte 0 of a pedal set's gamepad read holds when it succeeded: the result code 2, as
    /// for every read (the report id follows in byte 1).
    /// </summary>
    public enum DeviceCollectionReportId : byte
    {
        Gamepad = 2
    }
}
