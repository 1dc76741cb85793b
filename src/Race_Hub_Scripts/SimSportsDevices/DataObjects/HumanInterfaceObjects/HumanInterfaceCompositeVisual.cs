using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// A group of LEDs driven by data rather than by input, such as an RPM or flag light; its
    /// default colour is off.
    /// </summary>
    public abstract class HumanInterfaceCompositeVisual : HumanInterfaceObject, IHumanInterfaceObjectComposite
    {
        public SimDeviceVisualMapping VisualMapping { get; }
        public List<HIO_LED> HIO_LEDs { get; }
        public Color ColorDefault => Color.black;

        protected override int SortIndex => VisualMapping.Index;

        protected HumanInterfaceCompositeVisual(float orientation, Vector3 position, SimDeviceVisualMapping visualMapping, List<HIO_LED> hioLeds) : base(orientation, position)
        {
            VisualMapping = visualMapping;
            HIO_LEDs = hioLeds ?? new List<HIO_LED>();
        }

        public abstract void SetParentOnHIOs();
    }
}
