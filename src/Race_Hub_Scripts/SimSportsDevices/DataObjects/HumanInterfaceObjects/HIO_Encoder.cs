/*
 * Turns HID buttons into relative encoder pulses. On refresh, a pressed button with CompositeIndex
 * 0 sets PulsedMinus and one with CompositeIndex 1 sets PulsedPlus. Both flags are cleared first,
 * so they reflect only the buttons pressed at the latest refresh.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_Encoder : HumanInterfaceCompositeInput
    {
        public List<HIO_HIDButton> Buttons { get; }
        public bool PulsedMinus { get; private set; }
        public bool PulsedPlus { get; private set; }
        
        public HIO_Encoder(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, List<HIO_HIDButton> buttons, List<HIO_LED> hioLeds) : base(orientation, position, inputMapping, hioLeds)
        {
            Buttons = buttons;
        }
        
        public override void RefreshCompositeInput()
        {
            PulsedMinus = false;
            PulsedPlus = false;
            foreach (HIO_HIDButton hioButton in Buttons)
            {
                if (hioButton.Pressed)
                {
                    // Buttons with any other CompositeIndex are ignored; if both 0 and 1 are
                    // pressed, both flags are true.
                    switch (hioButton.CompositeIndex)
                    {
                        case 0:
                            PulsedMinus = true;
                            break;
                        case 1:
                            PulsedPlus = true;
                            break;
                    }
                }
            }
        }
        
        public override void SetParentOnHIOs()
        {
            foreach (HIO_HIDButton hioButton in Buttons)
            {
                hioButton.SetParentComposite(this);
            }
        } 
        
        public override Color GetCurrentColor()
        {
            // Reports black regardless of input state.
            return Color.black;
        }
    }
}
