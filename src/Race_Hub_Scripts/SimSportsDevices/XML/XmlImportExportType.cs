namespace Race_Hub_Scripts.SimSportsDevices.XML
{
    /// <summary>
    /// What an XML file holds: a device's own profile, or a preset to choose from. Each kind has
    /// its own folder.
    /// </summary>
    public enum XmlImportExportType
    {
        Profile,
        Preset
    }
}
