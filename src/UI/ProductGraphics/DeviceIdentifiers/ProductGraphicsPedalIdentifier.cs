using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    /// <summary>
    /// Identifier Class for a Pedal.
    /// Keeps track of the variables a Pedal has to be able to regenerate a certain part of the Product Image.
    /// It's a Record type.
    /// </summary>
    [System.Serializable]
    public record ProductGraphicsPedalIdentifier : ProductGraphicsDeviceIdentifier
    {
        public bool isSingles;
        public PedalBrakeVariant brakeVariant;
        
        public ProductGraphicsPedalIdentifier(SimSportsDevice simSportsDevice) : base(simSportsDevice)
        {
            // Any device that is not a pedal keeps the defaults, false and the default brake
            // variant, so it compares equal to a plain non-singles pedal.
            if (simSportsDevice is not SimSportsPedal simSportsPedal) return;

            PedalMechOverridesContainer pedalMechOverrides = simSportsPedal.ActualMechLayout;
            
            // Singles comes from MechLayout while the brake variant comes from ActualMechLayout.
            isSingles = simSportsPedal.MechLayout.IsSingles;
            brakeVariant = pedalMechOverrides.BrakeVariant;
        }
    }
}
