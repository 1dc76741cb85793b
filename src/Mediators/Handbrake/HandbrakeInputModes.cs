namespace Mediators.Handbrake
{
    /// <summary>
    /// How the handbrake reports itself: as an analog axis or as a button. The order matches the
    /// mode radio buttons and the byte the device stores.
    /// </summary>
    public enum HandbrakeInputModes : byte
    {
        Analog = 0,
        Button = 1
    }
}
