/*
 * Models an absolute encoder as an encoder with a second set of HID buttons, one per position. On
 * each refresh, the first pressed position button sets AbsolutePosition to its CompositeIndex and
 * flags Pulsed. The base encoder refresh then works out the relative minus/plus pulses from the
 * encoder buttons passed to the base constructor. Mode, position and default color are plain
 * settable state, and the Mode and position setters report whether the value changed.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;
using AbsoluteEncoderMode = Race_Hub_Scripts.SimSportsDevices.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_AbsoluteEncoder : HIO_Encoder
    {
        /// <summary>
        /// Hides the base Buttons: inside this class Buttons is the absolute-position list, while
        /// HIO_Encoder's own code still reads the encoder list given to its constructor.
        /// </summary>
        public List<HIO_HIDButton> Buttons { get; }
        public AbsoluteEncoderMode Mode { get; private set; }
        public int Steps { get; }
        public int AbsolutePosition { get; private set; } = 0;
        public bool Pulsed { get; private set; } = false;
        
        public HIO_AbsoluteEncoder(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, List<HIO_HIDButton> buttonsAbsolute, List<HIO_HIDButton> buttonsEncoder, int steps, List<HIO_LED> hioLeds) : base(orientation, position, inputMapping, buttonsEncoder, hioLeds)
        {
            Buttons = buttonsAbsolute;
            Steps = steps;
        }

        public bool SetMode(AbsoluteEncoderMode mode)
        {
            if (mode == Mode) return false;
            Mode = mode;
            return true;
        }

        public bool SetAbsolutePosition(int absolutePosition)
        {
            if (absolutePosition == AbsolutePosition) return false;
            AbsolutePosition = absolutePosition;
            return true;
        }

        public void SetColorDefault(Color color)
        {
            ColorDefault = color;
        }

        public override void RefreshCompositeInput()
        {
            // Pulsed is cleared first, so it is true only for a refresh in which some position
            // button is pressed; when none is, AbsolutePosition keeps its last value.
            Pulsed = false;
            foreach (HIO_HIDButton hioButton in Buttons)
            {
                if (hioButton.Pressed)
                {
                    int pressedButtonIndex = hioButton.CompositeIndex;
                    AbsolutePosition = pressedButtonIndex;
                    Pulsed = true;
                    // If several position buttons are pressed, the one earliest in Buttons wins.
                    break;             
                }
            }
            
            base.RefreshCompositeInput();
        }
        
        /// <summary>
        /// Parents the position buttons and LEDs here, and the base call parents the encoder
        /// buttons, so both button lists end up under this composite.
        /// </summary>
        public override void SetParentOnHIOs()
        {
            foreach (HIO_HIDButton hioButton in Buttons)
            {
                hioButton.SetParentComposite(this);
            }

            foreach (HIO_LED hioLed in HIO_LEDs)
            {
                hioLed.SetParentComposite(this);
            }

            base.SetParentOnHIOs();
        }

        public override Color GetCurrentColor()
        {
            return ColorDefault;
        }
    }
}
