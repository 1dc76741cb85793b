using System;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.Utility.XML.Handbrake
{
    /// <summary>
    /// A default profile set up in the scene for one handbrake identifier; guidStr keeps its GUID
    /// across serialization.
    /// </summary>
    [Serializable]
    public class HandbrakeDefaultProfileXmlContainer
    {
        public SimSportsDeviceIdentifier Identifier;
        public SimSportsHandbrakeProfileXML ProfileXML;
        public string guidStr;

        public Guid Guid => Guid.Parse(guidStr);

        public string GetDefaultFileName(SimSportsHandbrake device) => $"Default {device.GetDeviceName()} Profile.xml";
    }
}
