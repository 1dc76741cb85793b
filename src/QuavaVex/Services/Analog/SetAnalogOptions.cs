namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Sub-command of Set_Analog_Options; each mirrors the GetAnalogOptions value that reads the
    /// same setting back (Get_Game_Profile_ID = 17, Get_Calibration_Mode = 18, Get_Input_Mode = 33).
    /// </summary>
    public enum SetAnalogOptions : byte
    {
        Set_Game_Profile_ID = 0x11,
        Set_Calibration_Mode = 0x12,
        Set_Calibration_In_Progress = 0x13,
        Set_Input_Mode = 33
    }
}
