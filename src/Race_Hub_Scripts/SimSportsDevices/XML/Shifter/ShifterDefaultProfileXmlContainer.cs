using System;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace Race_Hub_Scripts.SimSportsDevices.XML.Shifter
{
    /// <summary>
    /// A default profile set up in the scene for one shifter identifier; guidStr keeps its GUID
    /// across serialization.
    /// </summary>
    [Serializable]
    public class ShifterDefaultProfileXmlContainer
    {
        public SimSportsDeviceIdentifier Identifier;
        public SimSportsShifterProfileXML ProfileXML;
        public string guidStr;

        public Guid Guid => Guid.Parse(guidStr);

        public string GetDefaultFileName(SimSportsShifter device) => $"Default {device.GetDeviceName()} Profile.xml";
    }
}
