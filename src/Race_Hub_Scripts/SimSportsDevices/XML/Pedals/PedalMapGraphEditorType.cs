namespace Race_Hub_Scripts.SimSportsDevices.XML.Pedals
{
    /// <summary>
    /// Which graph editor a pedal profile's maps were made with; stored in the profile XML, none
    /// is named in code.
    /// </summary>
    public enum PedalMapGraphEditorType
    {
    }
}
