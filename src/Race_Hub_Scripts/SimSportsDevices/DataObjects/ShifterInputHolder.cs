using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// The latest input of a shifter: its analog values plus one entry per gear button, 1 while
    /// pressed.
    /// </summary>
    public class ShifterInputHolder : PedalInputHolder
    {
        public int[] buttons = new int[8];
    }
}
