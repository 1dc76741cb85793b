namespace Mediators.LedRendering
{
    /// <summary>The layers an RPM LED is coloured from, keyed in its priority handler.</summary>
    public enum RpmLedDataPriorityIndex
    {
        RpmNormActive,
        RpmNormBlink,
        PitLimiter
    }
}
