namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Who drives the wheel LEDs: the host (external control) or the wheel itself (standalone).
    /// </summary>
    public enum LED_OVERALL_STATE_TYPE : byte
    {
        LED_NO_STATE = 0x00,
        LED_EXTERNAL_CONTROL = 0x01,
        LED_STANDALONE_STATE = 0x02
    }
}
