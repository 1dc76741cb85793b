using System;
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Hat read either from a HID hat or from a set of direction buttons, per HatType.
    /// </summary>
    public class HIO_Hat : HumanInterfaceCompositeInput
    {
        public HIO_HIDHat Hat { get; }
        /// <summary>
        /// Buttons are required to be in Index order from low to high
        /// </summary>
        public List<HIO_HIDButton> HatButtons { get; }
        public HIOHatType HatType { get; }
        public HatDirectionType HatDirection { get; private set; }

        /// <summary>
        /// No LEDs are passed, so a hat has none of its own.
        /// </summary>
        public HIO_Hat(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDHat hat, HIOHatType hatType, List<HIO_HIDButton> hatButtons) : base(orientation, position, inputMapping, null)
        {
            Hat = hat;
            HatType = hatType;
            HatButtons = hatButtons;
        }

        public override void RefreshCompositeInput()
        {
            switch (HatType)
            {
                case HIOHatType.HIDHat:
                    HatDirection = Hat.HatDirection;
                    break;
                case HIOHatType.HIDButtons:
                    // Get the two orientations of the first two pressed buttons
                    List<float> orientations = new List<float>();
                    foreach (HIO_HIDButton hioHatButton in HatButtons)
                    {
                        if (hioHatButton.Pressed)
                        {
                            orientations.Add(hioHatButton.Orientation);
                            if (orientations.Count == 2) break;
                        }
                    }

                    // Nothing direction -> Set to None
                    if (orientations.Count == 0)
                    {
                        HatDirection = HatDirectionType.None;
                        break;
                    }

                    // Get the average of the orientations
                    float totalOrientation = 0;
                    foreach (float orientation in orientations)
                    {
                        totalOrientation += orientation;
                    }
                    // Mean of the angles, as fractions of a turn, e.g. 0 and 0.25 give 0.125. Angles
                    // that wrap round, such as 0.875 and 0.125, are brought together first so they
                    // average to 0.
                    if (orientations.Count == 2 && Mathf.Abs(orientations[0] - orientations[1]) > 0.5f) totalOrientation += 1;
                    totalOrientation /= orientations.Count;
                    totalOrientation %= 1;
                    
                    HatDirection = DirectionUtil.AngleToHatDirection(totalOrientation);
                    break;
            }
        }

        /// <summary>
        /// Only the HID hat is claimed here; the hat buttons keep whatever parent they have.
        /// </summary>
        public override void SetParentOnHIOs()
        {
            Hat.SetParentComposite(this);
        } 

        public override Color GetCurrentColor()
        {
            return Color.black;
        }
    }
}
