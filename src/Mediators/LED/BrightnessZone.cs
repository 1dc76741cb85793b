namespace Mediators.LED
{
    /// <summary>The LED groups whose brightness the brightness panel sets separately.</summary>
    public enum BrightnessZone
    {
        STEERINGWHEEL_BUTTONS,
        STEERINGWHEEL_SHIFTLIGHTS,
        STEERINGWHEEL_FLAGLIGHTS,
        PEDALS,
        WHEELBASE,
        HANDBRAKE,
        SHIFTER,
        IDLE_MODE
    }
}
