namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// HID report ids of a wheelbase: commands go out as outgoing ('k'), their replies come back as
    /// incoming ('l'), the button report as input_report and the gamepad collection as joystick.
    /// </summary>
    public enum WheelbaseReportIDs : byte
    {
        joystick = 1,
        input_report = 2,
        outgoing = 107,
        incoming = 108
    }
}
