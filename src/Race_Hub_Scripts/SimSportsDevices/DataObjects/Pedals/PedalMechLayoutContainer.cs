/*
 * Turns the raw mechanical layout a pedal set reports into typed enums and bools. It is the
 * detected layout that PedalMechOverridesContainer.SetNonOverriddenValues draws from for every
 * value the device does not override.
 */
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices.Pedals;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals
{
    /// <summary>
    /// The mechanical layout a pedal set detects on its own (Get_Mech_Layout).
    /// </summary>
    public class PedalMechLayoutContainer
    {
        public bool IsSingles;
        public PedalBrakeType BrakeType;
        public PedalBrakeVariant BrakeVariant;
        public PedalThrottleVariant ThrottleVariant;
        public PedalClutchVariant ClutchVariant;
        public PedalLedLayoutType LedLayout;
        public bool AbsCapable;

        /// <summary>
        /// Leaves every field at its default: false for the bools and the zero value of each enum.
        /// </summary>
        public PedalMechLayoutContainer()
        {
        }

        public PedalMechLayoutContainer(PedalMechLayout layout)
        {
            // Any nonzero byte counts as true, not just 1.
            IsSingles = layout.IsSingles != 0;
            // The enum casts do not check range, so a number with no named member is kept as that
            // number, and ToString prints it as digits.
            BrakeType = (PedalBrakeType)layout.BrakeType;
            BrakeVariant = (PedalBrakeVariant)layout.BrakeVariant;
            ThrottleVariant = (PedalThrottleVariant)layout.ThrottleVariant;
            ClutchVariant = (PedalClutchVariant)layout.ClutchVariant;
            LedLayout = (PedalLedLayoutType)layout.LedLayout;
            AbsCapable = layout.AbsCapable != 0;
        }

        public override string ToString()
        {
            return $"Singles {IsSingles} | Brake {BrakeType} {BrakeVariant} | Throttle {ThrottleVariant} | Clutch {ClutchVariant} | Leds {LedLayout} | ABS {AbsCapable}";
        }
    }
}
