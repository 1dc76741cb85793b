namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Overall state of the wheelbase, from the status reply's ValraVoStatus byte; 0 is the state
    /// before the first reply.
    /// </summary>
    public enum WheelbaseSystemStatus : byte
    {
        operational = 1,
        test_mode = 2
    }
}
