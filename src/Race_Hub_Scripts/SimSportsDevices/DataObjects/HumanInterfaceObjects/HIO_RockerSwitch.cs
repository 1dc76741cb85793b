/*
 * Treats HIO_Button composites as the minus and plus sides of one rocker. Mode and colors set on
 * the switch are pushed down to each button. Refreshing the switch refreshes each button and maps
 * its Pressed state to PressedMinus or PressedPlus by the button's input-mapping index.
 */
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_RockerSwitch : HumanInterfaceCompositeInput
    {
        public List<HIO_Button> Buttons { get;  }
        public ButtonMode Mode { get; private set; }
        public Color ColorPressed { get; private set; }
        
        public bool PressedMinus { get; private set; }
        public bool PressedPlus { get; private set; }

        public HIO_RockerSwitch(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, List<HIO_Button> buttons, List<HIO_LED> hioLeds) : base(orientation, position, inputMapping, hioLeds)
        {
            Buttons = buttons;
        }

        public bool SetMode(ButtonMode mode)
        {
            // The early return compares only the switch's own Mode. A mode a button declined
            // earlier is therefore not pushed again until the switch mode changes, and each button
            // may still reject a mode it does not support.
            if (mode == Mode) return false;
            Mode = mode;
            
            foreach (HIO_Button hioButton in Buttons)
            {
                hioButton.SetMode(mode);
            }
            return true;
        }
        
        public void SetColorDefault(Color color)
        {
            ColorDefault = color;
            foreach (HIO_Button hioButton in Buttons)
            {
                hioButton.SetColorDefault(color);
            }
        }
        
        public void SetColorPressed(Color color)
        {
            ColorPressed = color;
            foreach (HIO_Button hioButton in Buttons)
            {
                hioButton.SetColorPressed(color);
            }
        }
        
        public void SetDefaultAndPressedColors(Color colorDefault, Color colorPressed)
        {
            SetColorDefault(colorDefault);
            SetColorPressed(colorPressed);
        }
        
        public override void RefreshCompositeInput()
        {
            PressedMinus = false;
            PressedPlus = false;
            foreach (HIO_Button hioButton in Buttons)
            {
                hioButton.RefreshCompositeInput();
                // Uses the button's InputMapping.Index rather than a HID CompositeIndex: 0 is
                // minus, 1 is plus, and any other index is ignored. The button is refreshed first
                // so its Pressed value is current.
                switch (hioButton.InputMapping.Index)
                {
                    case 0:
                        PressedMinus = hioButton.Pressed;
                        break;
                    case 1:
                        PressedPlus = hioButton.Pressed;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Each button is parented to the switch and then parents its own HID button and LEDs to
        /// itself, so those end up under the buttons rather than directly under the switch.
        /// </summary>
        public override void SetParentOnHIOs()
        {
            foreach (HIO_Button hioButton in Buttons)
            {
                hioButton.SetParentComposite(this);
                hioButton.SetParentOnHIOs();
            }
        } 
        
        public override Color GetCurrentColor()
        {
            return Color.black;
        }
    }
}
