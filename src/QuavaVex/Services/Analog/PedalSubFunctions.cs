namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// The command byte after the collection byte of a pedal, handbrake or shifter packet.
    /// 0x30 and 0x31 are the set and get of the analog options (see AnalogUtilPIC), which carry a
    /// GetAnalogOptions or SetAnalogOptions byte next. Get_Factory_Default is 0x02 because its
    /// reply is the General report itself, with the hardware id after it.
    /// </summary>
    public enum PedalSubFunctions : byte
    {
        Set_Analog_Options = 0x30,
        Get_Analog_Options = 0x31,
        Get_Pedal_Position = 0x32,
        Set_Mech_Overrides = 0x33,
        Get_Mech_Overrides = 0x34,
        Get_Mech_Layout = 0x35,
        SET_GAME_ABS = 0x36,
        GET_GAME_ABS = 0x37,
        GET_CURRENT_GAME_PROFILE = 0x38,
        Get_Factory_Default = 0x02
    }
}
