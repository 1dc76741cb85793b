/*
 * Holds the settings of one RPM LED group: activation and blink thresholds, active and blink
 * colors, and a pair of pit-limiter colors. Each setter returns whether its value changed. The
 * copy constructor and SetValuesFromOther reuse these setters to copy settings from another
 * instance.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_RPMLED : HumanInterfaceCompositeVisual
    {
        public float ActiveLimit { get; private set; } = 0f;
        public float BlinkLimit { get; private set; } = 0f;
        public Color ColorActive { get; private set; }
        public Color ColorBlink { get; private set; }
        public Color ColorPitLimiter1 { get; private set; }
        public Color ColorPitLimiter2 { get; private set; }

        public HIO_RPMLED(float orientation, Vector3 position, SimDeviceVisualMapping visualMapping, List<HIO_LED> HIOLEDs) : base(orientation, position, visualMapping, HIOLEDs)
        {
        }

        /// <summary>
        /// Builds a new list holding the same HIO_LED objects, so adding or removing entries in one
        /// copy leaves the other's list alone while the LEDs themselves are shared.
        /// </summary>
        public HIO_RPMLED(HIO_RPMLED rpmLed) : base(rpmLed.Orientation, rpmLed.Position, rpmLed.VisualMapping, new List<HIO_LED>(rpmLed.HIO_LEDs))
        {
            SetValuesFromOther(rpmLed);
        }

        public bool SetLimitActive(float newLimit)
        {
            if (ActiveLimit == newLimit) return false;
            ActiveLimit = newLimit;
            return true;
        }

        public bool SetLimitBlink(float newLimit)
        {
            if (BlinkLimit == newLimit) return false;
            BlinkLimit = newLimit;
            return true;
        }

        public bool SetColorActive(Color newColor)
        {
            if (ColorActive == newColor) return false;
            ColorActive = newColor;
            return true;
        }
        
        public bool SetColorBlink(Color newColor)
        {
            if (ColorBlink == newColor) return false;
            ColorBlink = newColor;
            return true;
        }
        
        public bool SetColorPitLimiter(Color newColor1, Color newColor2)
        {
            if (ColorPitLimiter1 == newColor1 && ColorPitLimiter2 == newColor2) return false;
            ColorPitLimiter1 = newColor1;
            ColorPitLimiter2 = newColor2;
            return true;
        }

        /// <summary>
        /// Copies every setting from the other instance; the change flags returned by the
        /// individual setters are discarded.
        /// </summary>
        public void SetValuesFromOther(HIO_RPMLED rpmLed)
        {
            SetLimitActive(rpmLed.ActiveLimit);
            SetLimitBlink(rpmLed.BlinkLimit);
            SetColorActive(rpmLed.ColorActive);
            SetColorBlink(rpmLed.ColorBlink);
            SetColorPitLimiter(rpmLed.ColorPitLimiter1, rpmLed.ColorPitLimiter2);
        }
        
        /// <summary>
        /// Sets the colors of the pit limiter colors based on the index.
        /// </summary>
        public void SetPitLimiterColorsFromIndex()
        {
            // Alternates the pit-limiter pattern by mapping-index parity. Index 4 gives
            // (ColorActive, black), and index 5 gives (black, ColorActive). It uses the current
            // ColorActive, so it must be called after that color is set.
            if (!Convert.ToBoolean(VisualMapping.Index & 1))
            {
                SetColorPitLimiter(ColorActive, Color.black);
            }
            else
            {
                SetColorPitLimiter(Color.black, ColorActive);
            }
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
