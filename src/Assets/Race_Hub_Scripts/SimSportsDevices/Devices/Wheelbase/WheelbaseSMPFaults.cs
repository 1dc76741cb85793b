namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Bit positions in the status reply's driveStatus field, the faults the motor drive reports.
    /// None is named by the program; each bit is shown by its position.
    /// </summary>
    public enum WheelbaseSMPFaults
    {
    }
}
