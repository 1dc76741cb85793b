namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Register addresses of the wheelbase's device-wide settings, read with start_read_drive_params
    /// and written with set_user_device_and_operational_settings.
    /// </summary>
    public enum WheelbaseHardwareSettings : ushort
    {
        addr_max_motor_current = 6001,
        addr_valravo_options = 6002,
        addr_reserved_ui_bits = 6003,
        addr_various_settings_bits_1 = 6004,
        addr_desktop_spring_gain = 6005,
        addr_standbys_settings = 6006
    }
}
