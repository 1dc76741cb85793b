using Race_Hub_Scripts.SimSportsDevices.XML;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// A profile manager of one device kind; imported profiles are offered to every manager, and
    /// each takes only profiles of its own class.
    /// </summary>
    public interface IDeviceProfileManager
    {
        void AddProfile(ISimSportsDeviceProfileXML profile, string path, bool triggerEvent = true);
    }
}
