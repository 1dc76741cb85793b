/*
 * Serializable defaults for each device type: LED color, brightness and on/off state, plus the
 * steering wheel zone brightness and the idle-mode brightness, which all start at 1.
 */
using System;
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

namespace Display.Profile
{
    [Serializable]
    public class DefaultLEDSerializables
    {
        /// <summary>
        /// Reports the defaults as missing when the color or brightness list is null or empty. The
        /// LED toggle list is not checked.
        /// </summary>
        public bool IsNull()
        {
            return deviceDefaultColor.IsNullOrEmpty() || deviceDefaultBrightness.IsNullOrEmpty();
        }
        
        public List<SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, Color>> deviceDefaultColor = new ();
        public List<SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, float>> deviceDefaultBrightness = new ();
        public List<SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, bool>> deviceDefaultLedToggle = new ();
        
        
        public float steeringwheelBrightnessZoneButtons = 1;
        public float steeringwheelBrightnessZoneRev     = 1;
        public float steeringwheelBrightnessZoneFlag    = 1;
        public float idleModeBrightness = 1;
    }
}
