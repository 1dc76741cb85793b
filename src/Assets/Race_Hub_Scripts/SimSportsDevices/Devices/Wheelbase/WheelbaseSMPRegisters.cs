namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Addresses of motor drive registers written with set_user_device_and_operational_settings.
    /// </summary>
    public enum WheelbaseSMPRegisters : ushort
    {
        SMP_SYSTEM_CONTROL = 554,
        SMP_TORQUELIMIT_CONT = 1030,
        SMP_TORQUELIMIT_PEAK = 1031,
        SMP_MAX_OUTPUT_POWER = 1032
    }
}
