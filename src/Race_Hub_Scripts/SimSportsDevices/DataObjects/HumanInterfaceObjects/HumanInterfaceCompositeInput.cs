using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// A control read from HID inputs, such as a button with its LEDs or a paddle. Without LEDs the
    /// list is empty, never null.
    /// </summary>
    public abstract class HumanInterfaceCompositeInput : HumanInterfaceObject, IHumanInterfaceObjectComposite
    {
        public SimDeviceInputMapping InputMapping { get; }
        public List<HIO_LED> HIO_LEDs { get; }
        public Color ColorDefault { get; protected set; }

        protected override int SortIndex => InputMapping.Index;

        protected HumanInterfaceCompositeInput(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, List<HIO_LED> hioLeds) : base(orientation, position)
        {
            InputMapping = inputMapping;
            HIO_LEDs = hioLeds ?? new List<HIO_LED>();
        }

        /// <summary>
        /// Updates the control's outputs from its HID inputs.
        /// </summary>
        public abstract void RefreshCompositeInput();

        public abstract void SetParentOnHIOs();

        /// <summary>
        /// The colour the control's LEDs should show now.
        /// </summary>
        public abstract Color GetCurrentColor();
    }
}
