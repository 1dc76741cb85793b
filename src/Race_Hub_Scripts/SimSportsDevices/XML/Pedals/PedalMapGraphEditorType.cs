namespace Race_Hub_Scripts.SimSportsDevices.XML.Pedals
{
    /// <summary>
    /// Which graph editor a pedal profile's maps were made with; stored in the profile XML. The
    /// line chart (LineChartWrapper) is the one editor here; the XML writer needs the value a new
    /// profile holds to be a member.
    /// </summary>
    public enum PedalMapGraphEditorType
    {
        LineChart
    }
}
