namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Firmware differences a wheel class declares in SetFirmwareBehaviorFlags; unset flags are
    /// false.
    /// </summary>
    public enum SteeringWheelFirmwareBehaviorType
    {
        LedSequenceCommandHandlesMissingIndexes
    }
}
