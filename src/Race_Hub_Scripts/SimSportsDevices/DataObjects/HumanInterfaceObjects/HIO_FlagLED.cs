/*
 * A visual-only composite that groups flag LEDs; it adds no state of its own and only sets itself
 * as parent composite of its LEDs.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_FlagLED : HumanInterfaceCompositeVisual
    {
        public HIO_FlagLED(float orientation, Vector3 position, SimDeviceVisualMapping visualMapping, List<HIO_LED> HIOLEDs) : base(orientation, position, visualMapping, HIOLEDs)
        {
        }
        
        public override void SetParentOnHIOs()
        {
            foreach (HIO_LED hioLed in HIO_LEDs)
            {
                hioLed.SetParentComposite(this);
            }
        } 
    }
}
