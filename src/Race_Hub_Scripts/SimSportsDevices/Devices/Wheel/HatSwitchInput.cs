namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Direction of a kinky switch's hat in the legacy input model.
    /// </summary>
    public enum HatSwitchInput
    {
        NONE,
        Up,
        Down,
        Right,
        Left
    }
}
