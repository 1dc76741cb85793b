using QuavaVex.SimSportsDevices;
using UnityEngine.Localization;

namespace ServicesAndManagers
{
    /// <summary>
    /// Localized names of things the code names by enum: the entry is the enum value's name in the
    /// string table named after the enum.
    /// </summary>
    public static class LocalizationStringManager
    {
        public static string GetSimDeviceTypeLocalizedString(SimDeviceType deviceType)
        {
            return new LocalizedString(nameof(SimDeviceType), deviceType.ToString()).GetLocalizedString();
        }
    }
}
