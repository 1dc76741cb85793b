namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Whether a hat is read from a HID hat or from one HID button per direction.
    /// </summary>
    public enum HIOHatType
    {
        HIDHat,
        HIDButtons
    }
}
