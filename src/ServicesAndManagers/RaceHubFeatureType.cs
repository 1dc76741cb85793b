namespace ServicesAndManagers
{
    /// <summary>
    /// A program feature that FeatureManagementService can switch on or off.
    /// </summary>
    public enum RaceHubFeatureType
    {
        PedalAutocalibrationMode
    }
}
