using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Shared part of every object below the device: placement, parent and the order in which the
    /// device sorts its lists (by SortIndex).
    /// </summary>
    public abstract class HumanInterfaceObject : IHumanInterfaceObject, IComparable
    {
        public float Orientation { get; }
        public Vector3 Position { get; }
        public IHumanInterfaceObject Parent { get; private set; }
        public IHumanInterfaceObjectComposite ParentComposite { get; private set; }

        protected abstract int SortIndex { get; }

        protected HumanInterfaceObject(float orientation, Vector3 position)
        {
            Orientation = orientation;
            Position = position;
        }

        public void SetParent(IHumanInterfaceObject parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The composite becomes the parent too, so the device does not claim this object.
        /// </summary>
        public void SetParentComposite(IHumanInterfaceObjectComposite composite)
        {
            ParentComposite = composite;
            Parent = composite;
        }

        public int CompareTo(object obj)
        {
            return obj is HumanInterfaceObject other ? SortIndex.CompareTo(other.SortIndex) : 1;
        }
    }
}
