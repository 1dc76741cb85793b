/*
 * Immutable set of LED counts for four LED kinds: rev, flag, button and rotary. Each kind has a
 * physical count and a used count, all fixed in the constructor.
 */
namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    public class SteeringWheelLedInfo
    {
        public int LedCountPhysicalRev { get; }
        public int LedCountPhysicalFlag { get; }
        public int LedCountPhysicalButton { get; }
        public int LedCountPhysicalRotary { get; }

        public int LedCountUsedRev { get; }
        public int LedCountUsedFlag { get; }
        public int LedCountUsedButton { get; }
        public int LedCountUsedRotary { get; }

        /// <summary>
        /// Takes the four physical counts first, then the four used counts, each in rev, flag,
        /// button, rotary order. All are ints, so swapped arguments still compile.
        /// </summary>
        public SteeringWheelLedInfo(int ledCountPhysicalRev, int ledCountPhysicalFlag, int ledCountPhysicalButton, int ledCountPhysicalRotary,
            int ledCountUsedRev, int ledCountUsedFlag, int ledCountUsedButton, int ledCountUsedRotary)
        {
            LedCountPhysicalRev = ledCountPhysicalRev;
            LedCountPhysicalFlag = ledCountPhysicalFlag;
            LedCountPhysicalButton = ledCountPhysicalButton;
            LedCountPhysicalRotary = ledCountPhysicalRotary;

            LedCountUsedRev = ledCountUsedRev;
            LedCountUsedFlag = ledCountUsedFlag;
            LedCountUsedButton = ledCountUsedButton;
            LedCountUsedRotary = ledCountUsedRotary;
        }
    }
}
