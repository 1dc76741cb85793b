/*
 * Holds the object tree of one sim device. The constructor sorts the children into composite,
 * visual and input lists. It then sets itself as parent of any child still without one and fills
 * the typed lists through ReflectionUtil. SetHIDInputs takes the raw HID button, axis and hat
 * values and writes each one to the HID object at its mapped index. Only if at least one of them
 * changed does it refresh every composite input, so derived states such as hat directions and
 * pulses follow.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices.Devices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_Device : IHumanInterfaceObject
    {
        public float Orientation { get; }
        public Vector3 Position { get; }

        // Device can't have parents
        public IHumanInterfaceObject Parent => null;
        /// <summary>
        /// Always rejects the call: it only reports an error through ErrorInformer, and Parent
        /// stays null.
        /// </summary>
        public void SetParent(IHumanInterfaceObject parent)
        {
            ErrorInformer.AddErrorMessage("HIO devices can't have parents");
        }

        public SimSportsDevice Device { get; private set; }
        public Vector3 Size { get; }
        public List<IHumanInterfaceObject> Children { get; }

        /// <summary>
        /// Initialised empty before the constructor body runs, so FillHIOLists can add to these
        /// lists.
        /// </summary>
        public List<HIO_HIDButton> HIDButtons { get; private set; } = new List<HIO_HIDButton>();
        public List<HIO_HIDAxis> HIDAxes { get; private set; } = new List<HIO_HIDAxis>();
        public List<HIO_HIDHat> HIDHats { get; private set; } = new List<HIO_HIDHat>();
        public List<HIO_LED> LEDs { get; private set; } = new List<HIO_LED>();
        public List<HIO_Display> Displays { get; private set; } = new List<HIO_Display>();
        public List<IHumanInterfaceObjectComposite> Composites { get; private set; } = new List<IHumanInterfaceObjectComposite>();
        public List<HumanInterfaceCompositeInput> CompositeInputs { get; private set; } = new List<HumanInterfaceCompositeInput>();
        public List<HumanInterfaceCompositeVisual> CompositeVisuals { get; private set; } = new List<HumanInterfaceCompositeVisual>();

        // ---------------------- HIO Composite types ---------------------- \\

        public List<HIO_Button> Buttons { get; private set; } = new List<HIO_Button>();
        public List<HIO_Hat> Hats { get; private set; } = new List<HIO_Hat>();
        public List<HIO_Encoder> Encoders { get; private set; } = new List<HIO_Encoder>();
        public List<HIO_AbsoluteEncoder> AbsoluteEncoders { get; private set; } = new List<HIO_AbsoluteEncoder>();
        public List<HIO_Paddle> Paddles { get; private set; } = new List<HIO_Paddle>();
        public List<HIO_PaddleClutch> Clutches { get; private set; } = new List<HIO_PaddleClutch>();
        public List<HIO_RockerSwitch> RockerSwitches { get; private set; } = new List<HIO_RockerSwitch>();
        public List<HIO_KinkySwitch> KinkySwitches { get; private set; } = new List<HIO_KinkySwitch>();
        public List<HIO_RPMLED> LEDsRPM { get; private set; } = new List<HIO_RPMLED>();
        public List<HIO_FlagLED> LEDsFlag { get; private set; } = new List<HIO_FlagLED>();

        // ---------------------- Methods ---------------------- \\

        public HIO_Device(float orientation, Vector3 position, Vector3 size, List<IHumanInterfaceObject> children)
        {
            Orientation = orientation;
            Position = position;
            Size = size;
            Children = children;
            // Must come after Children is assigned, because FillHIOLists iterates it.
            FillHIOLists();
        }

        public void SetRenroTorDevice(SimSportsDevice device)
        {
            Device = device;
        }

        private void FillHIOLists()
        {
            Type compositeInterface = typeof(IHumanInterfaceObjectComposite);
            Type compositeVisual = typeof(HumanInterfaceCompositeVisual);
            Type compositeInput = typeof(HumanInterfaceCompositeInput);

            foreach (IHumanInterfaceObject child in Children)
            {
                Type childType = child.GetType();
                // The three type checks are independent, so one child can land in Composites and
                // also in CompositeVisuals or CompositeInputs. SetParentOnHIOs runs during this
                // pass, so composites claim their sub-objects before the parent loop below.
                if (compositeInterface.IsAssignableFrom(childType))
                {
                    IHumanInterfaceObjectComposite composite = (IHumanInterfaceObjectComposite)child;
                    Composites.Add(composite);
                    composite.SetParentOnHIOs();
                }

                if (compositeVisual.IsAssignableFrom(childType))
                {
                    HumanInterfaceCompositeVisual childComposite = (HumanInterfaceCompositeVisual)child;
                    CompositeVisuals.Add(childComposite);
                }

                if (compositeInput.IsAssignableFrom(childType))
                {
                    HumanInterfaceCompositeInput childComposite = (HumanInterfaceCompositeInput)child;
                    CompositeInputs.Add(childComposite);
                }
            }

            // Runs after every composite's SetParentOnHIOs, so a child that already has a parent
            // keeps it and only parentless children get the device.
            foreach (IHumanInterfaceObject child in Children)
            {
                if (child.Parent == null)
                {
                    child.SetParent(this);
                }
            }

            // Fill the lists with the children
            ReflectionUtil.FillListPropertiesFromListOfChildren(this, Children, true);
            
            // Loop through LEDS and update index
            for (int i = 0; i < LEDs.Count; i++)
            {
                LEDs[i].SetIndexInternal(i);
            }
        }

        /// <summary>
        /// Returns true only if at least one HID value changed. Mapped indices beyond an incoming
        /// list are skipped: with 8 button values, index 7 is read and index 8 is left as it was.
        /// </summary>
        public bool SetHIDInputs(List<bool> buttons, List<int> axes, List<int> hats)
        {
            bool somethingChanged = false;
            foreach (HIO_HIDButton hioButton in HIDButtons)
            {
                int buttonIndex = hioButton.HIDMapping.Index;
                if (buttons.Count - 1 >= buttonIndex)
                {
                    bool changed = hioButton.SetPressed(buttons[buttonIndex]);
                    if (changed) somethingChanged = true;
                }
            }
            foreach (HIO_HIDAxis hioAxis in HIDAxes)
            {
                int axisIndex = hioAxis.HIDMapping.Index;
                if (axes.Count - 1 >= axisIndex)
                {
                    bool changed = hioAxis.SetValueRaw(axes[axisIndex]);
                    if (changed) somethingChanged = true;
                }
            }
            foreach (HIO_HIDHat hioHat in HIDHats)
            {
                int hatIndex = hioHat.HIDMapping.Index;
                if (hats.Count - 1 >= hatIndex)
                {
                    bool changed = hioHat.SetHatDirection(hats[hatIndex]);
                    if (changed) somethingChanged = true;
                }
            }

            // When nothing changed, the composites are not refreshed and keep the state computed
            // at the last change.
            if (!somethingChanged) return false;

            // Refresh the composites
            foreach (HumanInterfaceCompositeInput compositeInput in CompositeInputs)
            {
                compositeInput.RefreshCompositeInput();
            }

            return true;
        }
    }
}
