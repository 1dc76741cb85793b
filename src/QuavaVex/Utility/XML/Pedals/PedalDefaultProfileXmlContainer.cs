using System;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.Utility.XML.Pedals
{
    /// <summary>
    /// A default profile set up in the scene for one pedal identifier; guidStr keeps its GUID
    /// across serialization.
    /// </summary>
    [Serializable]
    public class PedalDefaultProfileXmlContainer
    {
        public SimSportsPedalIdentifier Identifier;
        public SimSportsPedalProfileXML ProfileXML;
        public string guidStr;

        public Guid Guid => Guid.Parse(guidStr);

        public string GetDefaultFileName(SimSportsPedal device) => $"Default {device.GetDeviceName()} Profile.xml";
    }
}
