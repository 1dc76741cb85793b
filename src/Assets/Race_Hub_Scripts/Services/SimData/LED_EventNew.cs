namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// LED events a sim can raise; each is on or off.
    /// </summary>
    public enum LED_EventNew
    {
        PitLimiter,
        ABS_Active,
        TC_Active,
        ESP_Active,
        DRS_Allowed,
        DRS_Active,
        DRS_NextZone,
        OSP,
        LockUp_FL,
        LockUp_FR,
        LockUp_RL,
        LockUp_RR,
        Car_Left,
        Car_Right,
        Left_Indicator,
        Right_Indicator,
        LowBeam,
        HighBeam,
        Ignition_Off,
        Engine_Off,
        isOverheating
    }
}
