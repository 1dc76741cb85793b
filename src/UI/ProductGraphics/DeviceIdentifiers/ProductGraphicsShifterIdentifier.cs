using QuavaVex.SimSportsDevices.Devices;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    /// <summary>
    /// Identifier Class for a Shifter.
    /// Keeps track of the variables a Shifter has to be able to regenerate a certain part of the Product Image.
    /// It's a Record type.
    /// </summary>
    [System.Serializable]
    public record ProductGraphicsShifterIdentifier : ProductGraphicsDeviceIdentifier
    {
        /// <summary>
        /// No fields of its own, so all shifter identifiers compare equal to each other.
        /// </summary>
        public ProductGraphicsShifterIdentifier(SimSportsDevice simSportsDevice) : base(simSportsDevice) { }
    }
}
