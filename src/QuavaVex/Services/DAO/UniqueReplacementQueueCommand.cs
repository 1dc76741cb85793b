namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Keys of the unique-replacement queue: a newer action under the same key replaces the one
    /// still waiting.
    /// </summary>
    public enum UniqueReplacementQueueCommand
    {
        GetStatus,
        GetInput,
        SetAllLeds,
        GetSmpRegister,
        SetResponseCurve,
        SetRpm,
        SetSimDataBufferFlag
    }
}
