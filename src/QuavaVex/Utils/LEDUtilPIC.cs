using System.Drawing;

namespace QuavaVex.Utils
{
    /// <summary>
    /// Builds the LED colour packets of pedals, handbrakes and shifters: 0x02 (General
    /// collection), 0x30 for writes or 0x31 for reads, the RGB sub-command, then its arguments.
    /// The reply holds R, G and B after the echoed report id. The sibling of AnalogUtilPIC.
    /// </summary>
    public static class LEDUtilPIC
    {
        private const byte General = 0x02;
        private const byte Set = 0x30;
        private const byte Get = 0x31;
        private const byte Rgb = 0x40;

        /// <summary>R, G, B, then 1 to only store the colour or 0 to also show it.</summary>
        public static byte[] CreateSetRGBDataPackage(Color color, int onlySave)
        {
            return new byte[] { General, Set, Rgb, color.R, color.G, color.B, (byte)onlySave };
        }

        public static byte[] CreateGetRGBBrightnessDataPackage()
        {
            return new byte[] { General, Get, Rgb };
        }
    }
}
