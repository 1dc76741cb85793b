namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Marks the legacy per-LED settings classes that a SteeringWheelLedGroup holds.
    /// </summary>
    public interface ISteeringWheelLed
    {
    }
}
