using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices.Pedals;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals
{
    /// <summary>
    /// The mechanical overrides stored on a pedal set, plus its hardware id. The pedal's
    /// ActualMechLayout is a copy of it with every value that is not overridden taken from the
    /// detected layout.
    /// </summary>
    public class PedalMechOverridesContainer
    {
        public SimSportsPedalHardwareId HwIdActual;
        public PedalBrakeType BrakeType;
        public PedalBrakeVariant BrakeVariant;
        public PedalThrottleVariant ThrottleVariant;
        public PedalClutchVariant ClutchVariant;
        public PedalLedLayoutType LedLayout;
        public bool AbsCapable;
        public bool overridesLoaded;

        private bool absCapableOverridden;

        public void SetValuesFromOverrides(PedalMechOverrides overrides)
        {
            BrakeVariant = (PedalBrakeVariant)overrides.BrakeVariant;
            absCapableOverridden = overrides.AbsCapableOverridden != 0;
            AbsCapable = absCapableOverridden && overrides.AbsCapable != 0;
            BrakeType = (PedalBrakeType)overrides.BrakeType;
            LedLayout = (PedalLedLayoutType)overrides.LedLayout;
        }

        /// <summary>
        /// True when any mechanical value is overridden on the device.
        /// </summary>
        public bool PedalHasOverrides()
        {
            return BrakeVariant != PedalBrakeVariant.Undefined
                   || BrakeType != PedalBrakeType.BrakeTypeUndefined
                   || LedLayout != PedalLedLayoutType.LedLayoutUndefined
                   || absCapableOverridden;
        }

        /// <summary>
        /// Fills every value that is not overridden from the detected layout.
        /// </summary>
        public void SetNonOverriddenValues(PedalMechLayoutContainer layout)
        {
            if (BrakeVariant == PedalBrakeVariant.Undefined)
                BrakeVariant = layout.BrakeVariant;
            if (BrakeType == PedalBrakeType.BrakeTypeUndefined)
                BrakeType = layout.BrakeType;
            if (LedLayout == PedalLedLayoutType.LedLayoutUndefined)
                LedLayout = layout.LedLayout;
            if (!absCapableOverridden)
                AbsCapable = layout.AbsCapable;
            ThrottleVariant = layout.ThrottleVariant;
            ClutchVariant = layout.ClutchVariant;
        }

        public override string ToString()
        {
            return $"HwId {HwIdActual} | Brake {BrakeType} {BrakeVariant} | Throttle {ThrottleVariant} | Clutch {ClutchVariant} | Leds {LedLayout} | ABS {AbsCapable} (overridden {absCapableOverridden})";
        }
    }
}
