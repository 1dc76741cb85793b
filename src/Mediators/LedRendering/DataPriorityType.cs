namespace Mediators.LedRendering
{
    /// <summary>Where a prioritized LED value comes from: the game's data or a device's input.</summary>
    public enum DataPriorityType
    {
        GameData,
        DeviceInput
    }
}
