namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// The settings of one wheelbase profile; the value is the setting's slot in the profile data
    /// the device stores.
    /// </summary>
    public enum WheelbaseProfileSettings
    {
        addr_max_angle = 0,
        addr_main_gain = 1,
        addr_slew_rate_limit = 2,
        addr_endstop_offset = 3
    }
}
