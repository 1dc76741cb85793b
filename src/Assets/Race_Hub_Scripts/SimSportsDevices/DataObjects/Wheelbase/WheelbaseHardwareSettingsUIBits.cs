namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in the addr_reserved_ui_bits hardware setting, which the device keeps for the
    /// program. None is named by the program yet.
    /// </summary>
    public enum WheelbaseHardwareSettingsUIBits
    {
    }
}
