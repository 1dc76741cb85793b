using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel
{
    /// <summary>
    /// Mode of one rocker switch; both sides share it, so it is kept as the minus side's.
    /// </summary>
    [Serializable]
    public class RockerSwitchInfoXML
    {
        [XmlElement("ModeMinus")] public ButtonMode modeMinus;
    }
}
