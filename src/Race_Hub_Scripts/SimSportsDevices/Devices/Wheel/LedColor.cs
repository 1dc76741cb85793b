/*
 * Colour and intensity pair for one LED, with value equality and conversion to the device LED
 * struct.
 */
using System;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class LedColor : IEquatable<LedColor>
    {
        public Color color = Color.black;

        public byte intensity = 127; // 50%

        public LedColor()
        {
        }

        public LedColor(Color color, byte intensity = 128)
        {
            this.color = color;
            this.intensity = intensity;
        }

        /// <summary>
        /// Copies both values; Color is a struct, so the new instance shares no state with the
        /// other.
        /// </summary>
        public LedColor(LedColor other)
        {
            color = other.color;
            intensity = other.intensity;
        }

        /// <summary>
        /// When compensateColor is true, the colour passes through the LED conversion helper before
        /// packing; when false, the Unity colour is sent unchanged. Intensity always goes as
        /// stored.
        /// </summary>
        public COLOR_LED_STRUCT_TYPE ToStruct(bool compensateColor = true)
        {
            return new COLOR_LED_STRUCT_TYPE(compensateColor ? ColorUnityColorToLEDConversionUtil.GetLEDColor(color) : color, intensity);
        }

        public bool Equals(LedColor other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return color.Equals(other.color) && intensity == other.intensity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means a subclass instance never equals a plain LedColor.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LedColor) obj);
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares; both are public and mutable, so
        /// changing one changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(color, intensity);
        }
    }
}
