using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;

namespace Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel
{
    /// <summary>
    /// One RPM light: the normalised RPM at which it lights and blinks, and its colours.
    /// </summary>
    [Serializable]
    public class RpmLedXML
    {
        [XmlElement("ActiveLimit")] public float activeLimit;
        [XmlElement("BlinkLimit")] public float blinkLimit;
        [XmlElement("ActiveColor")] public LedColor activeColor = new LedColor();
        [XmlElement("BlinkColor")] public LedColor blinkColor = new LedColor();
    }
}
