using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// One node of a device's control tree: a HID input, an LED, a composite control or the device.
    /// </summary>
    public interface IHumanInterfaceObject
    {
        float Orientation { get; }
        Vector3 Position { get; }
        IHumanInterfaceObject Parent { get; }
        void SetParent(IHumanInterfaceObject parent);
    }
}
