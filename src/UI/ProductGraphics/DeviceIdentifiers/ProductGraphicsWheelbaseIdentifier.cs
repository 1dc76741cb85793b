using QuavaVex.SimSportsDevices.Devices;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    /// <summary>
    /// Identifier Class for a Wheelbase.
    /// Keeps track of the variables a Wheelbase has to be able to regenerate a certain part of the Product Image.
    /// It's a Record type.
    /// </summary>
    [System.Serializable]
    public record ProductGraphicsWheelbaseIdentifier : ProductGraphicsDeviceIdentifier
    {
        /// <summary>
        /// This field is excluded from serialization but still counts toward record value equality.
        /// </summary>
        [System.NonSerialized]
        private bool placeHolder;
        
        public ProductGraphicsWheelbaseIdentifier(SimSportsDevice simSportsDevice) : base(simSportsDevice) { }
    }
}
