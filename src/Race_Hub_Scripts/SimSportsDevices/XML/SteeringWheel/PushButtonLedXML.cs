using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;

namespace Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel
{
    /// <summary>
    /// Colours of one button, switch or rotary LED group: idle (inactive) and pressed (active).
    /// </summary>
    [Serializable]
    public class PushButtonLedXML
    {
        [XmlElement("ActiveColor")] public LedColor activeColor = new LedColor();
        [XmlElement("InactiveColor")] public LedColor inactiveColor = new LedColor();
    }
}
