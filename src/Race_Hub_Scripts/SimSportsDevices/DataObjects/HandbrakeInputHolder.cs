/*
 * Pedal input holder extended with one integer button field.
 */
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    public class HandbrakeInputHolder : PedalInputHolder
    {
        public int button;
    }
}
