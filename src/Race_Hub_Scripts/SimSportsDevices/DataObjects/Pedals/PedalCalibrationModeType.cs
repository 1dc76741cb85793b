namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals
{
    /// <summary>
    /// How a pedal or handbrake finds its calibration range; the value is sent to the device as
    /// one byte (Set_Calibration_Mode).
    /// </summary>
    public enum PedalCalibrationModeType : byte
    {
        Manual = 0,
        Automatic = 1
    }
}
