/*
 * Holds one push button's mode in the wheel profile XML, written as a Mode element.
 */
using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel
{
    [Serializable]
    public class PushButtonInfoXML
    {
        [XmlElement("Mode")] public ButtonMode mode;
    }
}
