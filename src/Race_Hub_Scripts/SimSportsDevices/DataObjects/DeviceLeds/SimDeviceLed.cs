/*
 * Holds one device LED's index, colour, transmit flag and colour priority, and copies these from
 * another LED or from an HIO_LED.
 */
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds
{
    public class SimDeviceLed
    {
        public int Index { get; protected set; }
        /// <summary>
        /// LEDs start black until a colour is assigned.
        /// </summary>
        public Color Color { get; set; } = Color.black;
        public bool TransmitLed = true;
        public int ColorPriority;

        public SimDeviceLed(int index)
        {
            Index = index;
        }

        public SimDeviceLed(HIO_LED hioLed)
        {
            SetData(hioLed);
        }

        public void SetData(SimDeviceLed deviceLed)
        {
            Index = deviceLed.Index;
            Color = deviceLed.Color;
            TransmitLed = deviceLed.TransmitLed;
            ColorPriority = deviceLed.ColorPriority;
        }

        /// <summary>
        /// ColorPriority is not taken from the HIO_LED, so it keeps its current value, which is 0
        /// on a new instance.
        /// </summary>
        public void SetData(HIO_LED hioLed)
        {
            Index = hioLed.Index;
            Color = hioLed.Color;
            TransmitLed = hioLed.TransmitLed;
        }
    }
}
