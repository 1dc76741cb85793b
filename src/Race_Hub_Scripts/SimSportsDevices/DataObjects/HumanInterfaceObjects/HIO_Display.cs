using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// A display on the device; it has no state of its own here.
    /// </summary>
    public class HIO_Display : HumanInterfaceObject
    {
        protected override int SortIndex => 0;

        public HIO_Display(float orientation, Vector3 position) : base(orientation, position)
        {
        }
    }
}
