using QuavaVex.SimSportsDevices.Devices;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    /// <summary>
    /// Identifier Class for a Handbrake.
    /// Keeps track of the variables a Handbrake has to be able to regenerate a certain part of the Product Image.
    /// It's a Record type.
    /// </summary>
    [System.Serializable]
    public record ProductGraphicsHandbrakeIdentifier : ProductGraphicsDeviceIdentifier
    {
        /// <summary>
        /// The base constructor stores nothing, so every handbrake identifier compares equal to
        /// every other one of the same record type.
        /// </summary>
        public ProductGraphicsHandbrakeIdentifier(SimSportsDevice simSportsDevice) : base(simSportsDevice) { }
    }
}
