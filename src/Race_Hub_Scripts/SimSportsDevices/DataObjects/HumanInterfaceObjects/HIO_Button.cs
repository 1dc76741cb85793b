/*
 * Represents a physical button that wraps one HID button and its LEDs. RefreshCompositeInput
 * copies the HID pressed state, and GetCurrentColor picks the pressed or default color from that
 * state. Modes are limited to the supported list given at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_Button : HumanInterfaceCompositeInput
    {
        public bool Pressed { get; private set; } = false;
        public ButtonMode Mode { get; private set; }
        public List<HIO_LED> Leds { get; }
        public HIO_HIDButton HidButton { get; }
        public Color ColorPressed { get; private set; }
        public List<ButtonMode> SupportedButtonModes { get; private set; }
        
        public HIO_Button(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, List<HIO_LED> leds, List<ButtonMode> supportedButtonModes, HIO_HIDButton hidButton) : base(orientation, position, inputMapping, leds)
        {
            Leds = leds;
            HidButton = hidButton;
            SupportedButtonModes = supportedButtonModes;
        }

        public bool SetMode(ButtonMode mode)
        {
            // Returns false without changing anything when the mode is already set or is not in
            // SupportedButtonModes. This lets callers such as the rocker switch push a mode that
            // some buttons decline.
            if (mode == Mode || !SupportedButtonModes.Contains(mode)) return false;
            Mode = mode;
            return true;
        }

        public void SetColorDefault(Color color)
        {
            ColorDefault = color;
        }
        
        public void SetColorPressed(Color color)
        {
            ColorPressed = color;
        }

        public void SetDefaultAndPressedColors(Color colorDefault, Color colorPressed)
        {
            SetColorDefault(colorDefault);
            SetColorPressed(colorPressed);
        }
        
        public override void RefreshCompositeInput()
        {
            // Pressed changes only here, so GetCurrentColor follows the HID button only after the
            // device refreshes its composite inputs.
            Pressed = HidButton.Pressed;
        }
        
        public override void SetParentOnHIOs()
        {
            HidButton.SetParentComposite(this);
            foreach (HIO_LED hioLed in Leds)
            {
                hioLed.SetParentComposite(this);
            }
        }
        
        public override Color GetCurrentColor()
        {
            if (!Pressed) return ColorDefault;
            return ColorPressed;
        }
    }
}
