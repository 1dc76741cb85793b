using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    /// <summary>
    /// Identifier Class for a Steering Wheel.
    /// Keeps track of the variables a Steering Wheel has to be able to regenerate a certain part of the Product Image.
    /// It's a Record type.
    /// </summary>
    [System.Serializable]
    public record ProductGraphicsSteeringWheelIdentifier : ProductGraphicsDeviceIdentifier
    {
        public SimDeviceWheelType wheelType;
        public bool hasDisplay;

        public ProductGraphicsSteeringWheelIdentifier(SimSportsDevice simSportsDevice) : base(simSportsDevice)
        {
            // Any other device type keeps the default wheel type with no display.
            if (simSportsDevice is not SimSportsSteeringWheel steeringWheel)
                return;

            // Record equality covers only wheel type and display, so wheels differing in nothing
            // else share one identifier.
            SimSportsSteeringWheelIdentifier wheelIdentifier = steeringWheel.GetSteeringWheelIdentifier();
            
            wheelType = wheelIdentifier.SteeringWheelType;
            hasDisplay = wheelIdentifier.HasDisplay;
        }
    }
}
