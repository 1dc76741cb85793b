using System.Collections.Generic;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// A control built from other objects; it claims them as its children and owns their LEDs.
    /// </summary>
    public interface IHumanInterfaceObjectComposite : IHumanInterfaceObject
    {
        List<HIO_LED> HIO_LEDs { get; }
        Color ColorDefault { get; }
        void SetParentOnHIOs();
    }
}
