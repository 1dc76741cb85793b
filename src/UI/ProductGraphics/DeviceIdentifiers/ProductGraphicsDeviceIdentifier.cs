using QuavaVex.SimSportsDevices.Devices;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    /// <summary>
    /// Identifier Class for a Device.
    /// The Base Identifier.
    /// Keeps track of the variables a Device has to be able to regenerate a certain part of the Product Image.
    /// It's a Record type.
    /// </summary>
    public record ProductGraphicsDeviceIdentifier
    {
        /// <summary>
        /// The device argument is ignored and no state is kept, so equality is decided only by the
        /// record type and the fields a subclass adds.
        /// </summary>
        public ProductGraphicsDeviceIdentifier(SimSportsDevice simSportsDevice)
        {
            
        }
    }
}
