namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// A device the communicators talk for.
    /// </summary>
    public interface ISimSportsDevice
    {
    }
}
