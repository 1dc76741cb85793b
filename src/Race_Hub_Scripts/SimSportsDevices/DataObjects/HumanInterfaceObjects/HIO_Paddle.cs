/*
 * Holds one shift paddle's state, which is updated from its HID axis and button when the device
 * refreshes its composite inputs. RefreshCompositeInput turns the children's current readings into
 * Value and Pressed according to Mode, so a mode change takes effect at the next refresh.
 * SetParentOnHIOs claims whichever children exist. The mode and connection setters return true
 * only when the stored value actually changes.
 */
using System;
using Wheel = QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Shift paddle read from an axis, a button, or both; the axis may be null.
    /// </summary>
    public class HIO_Paddle : HumanInterfaceCompositeInput
    {
        public HIO_HIDAxis Axis { get; }
        public HIO_HIDButton Button { get; }
        
        public PaddleMode Mode { get; private set; }
        public float Value { get; private set; }
        public bool Pressed { get; private set; }
        /// <summary>
        /// Starts as CONNECTED and changes only through SetConnectionState; the refresh never reads
        /// it.
        /// </summary>
        public Wheel.ANALOG_CONNECTION ConnectionState { get; private set; } = Wheel.ANALOG_CONNECTION.CONNECTED;

        /// <summary>
        /// No LEDs are passed to the base, so a paddle has none of its own.
        /// </summary>
        public HIO_Paddle(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDAxis axis, HIO_HIDButton button) : base(orientation, position, inputMapping, null)
        {
            Axis = axis;
            Button = button;
        }

        public bool SetMode(PaddleMode mode)
        {
            if (mode == Mode) return false;
            Mode = mode;
            return true;
        }

        public bool SetConnectionState(Wheel.ANALOG_CONNECTION connectionState)
        {
            if (connectionState == ConnectionState) return false;
            ConnectionState = connectionState;
            return true;
        }

        /// <summary>
        /// Range and Split both take the normalised axis value, Button mode gives 1 or 0 from the
        /// button, and any other mode throws ArgumentOutOfRangeException.
        /// </summary>
        public override void RefreshCompositeInput()
        {
            // Without an axis Value is never updated and keeps its last value.
            if (Axis != null)
                Value = Mode switch
                {
                    PaddleMode.Range or PaddleMode.Split => Axis.ValueNorm,
                    PaddleMode.Button => Button.Pressed ? 1f : 0f,
                    _ => throw new ArgumentOutOfRangeException()
                };
            // Button is assumed non-null here, although SetParentOnHIOs allows it to be null.
            Pressed = Button.Pressed;
        }
        
        public override void SetParentOnHIOs()
        {
            // The null-conditional calls let a paddle built without an axis or a button still
            // claim the child it has.
            Axis?.SetParentComposite(this);
            Button?.SetParentComposite(this);
        }        
        
        public override Color GetCurrentColor()
        {
            // Paddles have no LEDs of their own, so they report black.
            return Color.black;
        }
    }
}
