/*
 * Creates and owns one AnalogPin per analog input of a device, numbering them 0 to numberOfPins −
 * 1. Each pin is bound to the given device so that pin changes raise that device's events.
 */
using Newtonsoft.Json;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;

namespace QuavaVex.SimSportsDevices.DataObjects
{
    public class AnalogSettings
    {
        private AnalogPin[] analogPins;
        public AnalogPin[] AnalogPins => analogPins;

        public AnalogSettings(int numberOfPins, Devices.SimSportsDevice device)
        {
            analogPins = new AnalogPin[numberOfPins];
            for (var i = 0; i < AnalogPins.Length; i++)
            {
                AnalogPins[i] = new AnalogPin(i, device);
            }
        }
    }
}
