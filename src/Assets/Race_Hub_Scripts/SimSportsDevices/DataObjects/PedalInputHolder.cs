/*
 * Mutable bag of one pedal's integer readings at each processing stage, plus the sensor bounds; it
 * holds no logic.
 */
namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    public class PedalInputHolder
    {
        public int raw;
        public int linearized;
        public int filtered;
        public int calibrated;
        public int deadzone;
        public int responseCurve;
        public int gamepad;
        public int sensorMax;
        public int sensorMin;
    }
}
