using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// One LED: Index is its number on the device, IndexInternal its place in the device's LED
    /// list. LEDs with TransmitLed false are never sent.
    /// </summary>
    public class HIO_LED : HumanInterfaceObject
    {
        public int Index { get; }
        public int IndexInternal { get; private set; }
        public bool TransmitLed { get; }
        public Color Color { get; private set; } = Color.black;

        protected override int SortIndex => Index;

        public HIO_LED(float orientation, Vector3 position, int index, bool transmitLed = true) : base(orientation, position)
        {
            Index = index;
            TransmitLed = transmitLed;
        }

        public void SetIndexInternal(int indexInternal)
        {
            IndexInternal = indexInternal;
        }

        public void SetColor(Color color)
        {
            Color = color;
        }
    }
}
