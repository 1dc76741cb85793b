namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Command byte of a wheelbase packet, right after the report id. A reply carries its own
    /// command (reply_status is 1, reply_calvelin_status is 12, can_device_comm_reply is '3') or
    /// echoes the request.
    /// </summary>
    public enum WheelbaseUsbCommand : byte
    {
        request_status = 0,
        reply_status = 1,
        set_all_leds = 2,
        get_all_leds = 3,
        requestprofileheaderdata = 4,
        get_profile_data = 5,
        set_profile_data = 6,
        activate_profile = 7,
        set_num_profile = 8,
        set_default_profile = 9,
        save_user_settings = 10,
        request_status_calvelin = 11,
        reply_calvelin_status = 12,
        set_user_device_and_operational_settings = 13,
        start_read_drive_params = 14,
        reply_drive_params = 15,
        set_360_compatible = 16,
        set_wheel_center_here = 17,
        reload_from_flash = 18,
        goto_test_mode = 19,
        restart_drive = 20,
        enter_bootloader = 21,
        can_device_comm = 50,
        can_device_comm_reply = 51
    }
}
