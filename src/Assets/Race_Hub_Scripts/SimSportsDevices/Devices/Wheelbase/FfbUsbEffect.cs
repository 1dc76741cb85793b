namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Bit positions of the force feedback effects in the status reply's ffbEffectsInUse and
    /// ffbEffectsInActiveUse fields. None is named by the program.
    /// </summary>
    public enum FfbUsbEffect
    {
    }
}
