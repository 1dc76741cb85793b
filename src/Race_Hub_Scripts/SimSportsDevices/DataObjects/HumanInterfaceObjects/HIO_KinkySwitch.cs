/*
 * Combines a middle HID button, an encoder and a hat into one control and republishes their states
 * as its own outputs. The constructor parents the encoder and hat to this switch. Refreshing the
 * switch refreshes the hat and the encoder before copying their direction and pulses.
 */
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_KinkySwitch : HumanInterfaceCompositeInput
    {
        public HIO_HIDButton ButtonMiddle { get; }
        public HIO_Encoder Encoder { get; }
        public HIO_Hat Hat { get; }

        // Outputs
        public HatDirectionType HatDirection { get; private set; }
        public bool PulsedMinus { get; private set; }
        public bool PulsedPlus { get; private set; }
        public bool PressedMiddle { get; private set; }
        
        //  LED's are in the subcomposites
        public HIO_KinkySwitch(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDButton buttonMiddle, HIO_Encoder encoder, HIO_Hat hat) : base(orientation, position, inputMapping, null)
        {
            ButtonMiddle = buttonMiddle;
            Encoder = encoder;
            Hat = hat;
            Encoder.SetParentComposite(this);
            Hat.SetParentComposite(this);
        }

        public override void RefreshCompositeInput()
        {
            // The sub-composites are refreshed here before being read, so the outputs match the
            // current HID state rather than an earlier refresh.
            Hat.RefreshCompositeInput();
            HatDirection = Hat.HatDirection;

            Encoder.RefreshCompositeInput();
            PulsedMinus = Encoder.PulsedMinus;
            PulsedPlus = Encoder.PulsedPlus;
            
            // The middle button is a raw HID button, so its Pressed value is read directly without
            // any refresh.
            PressedMiddle = ButtonMiddle.Pressed;
        }
        
        public override void SetParentOnHIOs()
        {
            // The encoder's SetParentOnHIOs parents its HID buttons to the encoder, while the hat
            // composite itself is parented to this switch.
            ButtonMiddle.SetParentComposite(this);
            Encoder.SetParentOnHIOs();
            Hat.SetParentComposite(this);
        } 
        
        public override Color GetCurrentColor()
        {
            return Color.black;
        }
    }
}
