namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Sound the wheelbase plays when the id is written to its sound register.
    /// </summary>
    public enum WheelbaseSoundEffectId
    {
        Sound_TorqueActiveWhileIdling = 1
    }
}
