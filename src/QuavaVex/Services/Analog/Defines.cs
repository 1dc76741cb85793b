using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// The report ID a packet travels on: the gamepad collections report on 1, commands and
    /// their replies on 2 (Pedals is the name the analog commands use for it). HandbrakeGamepad
    /// is what byte 0 of a handbrake's or shifter's gamepad read holds when it succeeded: the
    /// result code 2.
    /// </summary>
    public enum DeviceCollection : byte
    {
        GamepadPrimary = 1,
        Gamepad = 1,
        Handbrake = 1,
        HandbrakeGamepad = 2,
        General = 2,
        Pedals = 2
    }
    /// <summary>
    /// The pin ids skip from 9 to 16, so Pin10 to Pin12 are 16 to 18. Never treat a pin as its
    /// position in the list.
    /// </summary>
    public enum AnalogPins
    {
        Pin1 = 1,
        Pin2 = 2,
        Pin3 = 3,
        Pin4 = 4,
        Pin5 = 5,
        Pin6 = 6,
        Pin7 = 7,
        Pin8 = 8,
        Pin9 = 9,
        Pin10 = 16,
        Pin11 = 17,
        Pin12 = 18
    }
    /// <summary>
    /// Pack = 1 lays the report out as 4 bytes with no padding: id, buttons, then a 16-bit x axis.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HandbrakeGamepadHid
    {
        public byte id;
        public byte buttons;
        public ushort x;
    }
    /// <summary>
    /// The values run on from 1 up to Get_Calibration_Mode = 18, then jump to 33 for
    /// Get_Input_Mode. New entries must not take 33.
    /// </summary>
    public enum GetAnalogOptions
    {
        Get_Analog_Sensitivity = 1,
        Get_Launch_control,
        Get_Calibration_Max,
        Get_Calibration_Min,
        Get_Launch_Biting_Point,
        Get_Analog_Mode,
        Get_Analog_Rotary_Positions,
        Get_Rotary_Press_Mode,
        Get_Analog_To_Digital_Point,
        Get_Launch_Control_Biting_Point,
        Get_Deadzone_MAX,
        Get_Deadzone_MIN,
        Get_Calibration_And_Deadzone_Values,
        Get_Response_Curve_Active_State,
        Get_Response_Curve_Chunk_Values,
        Get_Analog_Inputs,
        Get_Game_Profile_ID,
        Get_Calibration_Mode,
        Get_Input_Mode = 33,
    }
    /// <summary>
    /// Each stage adds one more processing step to the one before it: raw, then calibration, then
    /// deadzone, then response curve.
    /// </summary>
    public enum GetAnalogInputs
    {
        Raw,
        Raw_Cal,
        Raw_Cal_Dead,
        Raw_Cal_Dead_ResponseCurve,
        Extended_Data
    }

    /// <summary>
    /// Get_LED_Options is pinned at 19; the entries before it count up from 1.
    /// </summary>
    public enum GetLEDOptions
    {
        Get_LED_Mode_En = 1,
        Get_LED_Mode_On,
        Get_LED_Mode_Mode_Flashing,
        Get_LED_Mode_Timed,
        Get_LED_Flashing_Timer,
        Get_LED_Brightness_Options,
        Get_LED_Options = 19
    }
    public enum GetLEDBrightnessOptions
    {
        Red_Brightness = 1,
        Green_Brightness,
        Blue_Brightness,
        Yellow_Brightness,
        RGBY_Brightness
    }
}
