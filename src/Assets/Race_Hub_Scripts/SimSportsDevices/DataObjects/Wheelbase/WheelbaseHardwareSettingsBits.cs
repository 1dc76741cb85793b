namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in the addr_various_settings_bits_1 hardware setting.
    /// </summary>
    public enum WheelbaseHardwareSettingsBits
    {
        BIT_AUDIBLE_NOTIFICATIONS_ENA = 0
    }
}
