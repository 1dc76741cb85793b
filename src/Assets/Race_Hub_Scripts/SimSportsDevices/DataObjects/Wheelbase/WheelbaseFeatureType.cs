namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// Features a wheelbase model may support.
    /// </summary>
    public enum WheelbaseFeatureType
    {
        HighTorqueMode,
        iRacing360Hz
    }
}
