namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Sub-command of a can_device_comm packet, for the devices on the wheelbase's CAN bus. The
    /// reply to CAN_HID_CMD_GET_ALL_DEV echoes it, and its value is the number of device slots.
    /// CAN_HID_CMD_DEV_DATA carries a guest device's report (after its 4-byte CAN serial) both ways.
    /// </summary>
    public enum WheelbaseCanCommand : byte
    {
        CAN_HID_CMD_GET_ALL_DEV = 7,
        CAN_HID_CMD_DEV_DATA = 8
    }
}
