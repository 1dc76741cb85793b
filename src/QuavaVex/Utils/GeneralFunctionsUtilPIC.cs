using System;
using System.Linq;

namespace QuavaVex.Utils
{
    /// <summary>
    /// Builds the general-function packets shared by pedals, handbrakes, shifters and wheels:
    /// 0x02 (General collection), 0x00 (general group), then the sub-command and its arguments.
    /// The sibling of AnalogUtilPIC.
    /// </summary>
    public static class GeneralFunctionsUtilPIC
    {
        private const byte General = 0x02;
        private const byte GeneralGroup = 0x00;

        public static byte[] GetProductSerial() => new byte[] { General, GeneralGroup, 0x10 };

        /// <summary>
        /// The serial's ASCII bytes (ten) follow the sub-command.
        /// </summary>
        public static byte[] SetProductSerial(byte[] serial) => new byte[] { General, GeneralGroup, 0x11 }.Concat(serial).ToArray();

        public static byte[] SaveAllSettingsDataPackage() => new byte[] { General, GeneralGroup, 0x20 };

        /// <summary>
        /// Resets the device to the defaults of the given hardware id; callers may append 0x01,
        /// 0xFF to have it reboot afterwards.
        /// </summary>
        public static byte[] SetFactoryDefaults(byte deviceDefaultType) => new byte[] { General, GeneralGroup, 0x30, deviceDefaultType };

        /// <summary>
        /// The reply is the General report with the hardware id after it.
        /// </summary>
        public static byte[] GetFactoryDefaults() => new byte[] { General, GeneralGroup, 0x31 };

        /// <summary>
        /// Stores the profile GUID on the device (Set_Analog_Options, Set_Game_Profile_ID), its 16
        /// bytes in the order the get reply returns them.
        /// </summary>
        public static byte[] SetGameProfileID(Guid profileID) => new byte[] { General, 0x30, 0x11 }.Concat(profileID.ToByteArray()).ToArray();

        public static byte[] RebootDevice() => new byte[] { General, GeneralGroup, 0xFF };
    }
}
