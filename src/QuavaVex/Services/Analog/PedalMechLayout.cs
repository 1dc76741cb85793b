using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// The mechanical layout the pedals detect on their own, before any override.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalMechLayout
    {
        public byte IsSingles;
        public byte BrakeType;
        public byte BrakeVariant;
        public byte ThrottleVariant;
        public byte ClutchVariant;
        public byte LedLayout;
        public byte AbsCapable;
    }
}
