/*
 * Builds the LED command for the wheelbase firmware in seven slots. Callers mark LEDs and strips
 * in a slot with SelectLed and give it a colour with SetColor. GetLedLightDataArray then packs
 * each slot's bits and colour into a WheelbaseLedLightData. The struct below copies those seven
 * entries into fixed, sequential, byte-packed fields for sending.
 */
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using QuavaVex.Services;
using Mediators.LedRendering;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Will send over the corresponding struct so that it works with the wheelbase firmware
    /// Container containing all the WheelbaseLedLightData
    /// This Container is for individual control of each Led.
    /// </summary>
    public class WheelbaseLedLightDataContainer
    {
        private WheelbaseLedLightData[] LedLightDataArr = new WheelbaseLedLightData[7];

        /// <summary>
        /// In each slot, bit n selects LED n (32 bits) or strip n (6 bits).
        /// </summary>
        BitArray[] ledSelections = new BitArray[7];
        BitArray[] ledStripSelections = new BitArray[7];
        Color[] colors = new Color[7];
        

        public WheelbaseLedLightDataContainer()
        {
            for(int i = 0; i < 7 ; i++)
            {
                ledSelections[i] = new BitArray(32, false);
                ledStripSelections[i] = new BitArray(6, false);
            }
        }

        /// <summary>
        /// Only structIndex is checked; LedIndex must be 0–31 and stripIndex 0–5, or BitArray
        /// throws ArgumentOutOfRangeException. Bits are only set, never cleared here, so selections
        /// add up across calls.
        /// </summary>
        public void SelectLed(int structIndex, int LedIndex, int stripIndex)
        {
            if(structIndex < 0 || structIndex >= LedLightDataArr.Length)
            {
                ErrorInformer.AddErrorWithTrace("Incorrect struct index for Led light data");
                return;
            }

            ledSelections[structIndex][LedIndex] = true;
            ledStripSelections[structIndex][stripIndex] = true;
        }

        public void SetColor(int structIndex, Color color)
        {
            if (structIndex < 0 || structIndex >= LedLightDataArr.Length)
            {
                ErrorInformer.AddErrorWithTrace("Incorrect struct index for Led light data");
                return;
            }

            colors[structIndex] = color;
        }

        /// <summary>
        /// Rebuilds and returns the container's own array on each call, so a previously returned
        /// array changes with it. Slots never given a colour get 0, 0, 0.
        /// </summary>
        public WheelbaseLedLightData[] GetLedLightDataArray()
        {
            int[] ledSelectIntArr = new int[1];
            byte[] ledStripSelectByteArr = new byte[6];

            for(int i = 0; i < 7; i++)
            {
                // CopyTo packs bit 0 into the lowest bit of the int, so LEDs 0 and 3 give 0b1001 =
                // 9.
                ledSelections[i].CopyTo(ledSelectIntArr, 0);
                LedLightDataArr[i].ledSelect = (uint)ledSelectIntArr[0];

                // All six strip bits fit in the first byte; for example, strips 1 and 2 give 0b110
                // = 6.
                ledStripSelections[i].CopyTo(ledStripSelectByteArr, 0);
                LedLightDataArr[i].ledStripSelect = ledStripSelectByteArr[0];

                LedLightDataArr[i].r = colors[i].R;
                LedLightDataArr[i].g = colors[i].G;
                LedLightDataArr[i].b = colors[i].B;
            }

            return LedLightDataArr;
        }


    }

    /// <summary>
    /// Will send over the corresponding struct so that it works with the wheelbase firmware
    /// Container containing all the WheelbaseLedLightData
    /// This Container is for individual control of each Led.
    /// </summary>
    
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseLedLightDataStructContainer
    {
        public WheelbaseLedLightData LedLightData0;

        public WheelbaseLedLightData LedLightData1;

        
        public WheelbaseLedLightData LedLightData2;

        
        public WheelbaseLedLightData LedLightData3;

        public WheelbaseLedLightData LedLightData4;

        public WheelbaseLedLightData LedLightData5;

        public WheelbaseLedLightData LedLightData6;


        /// <summary>
        /// Calls GetLedLightDataArray, so the container's selections and colours must be set first;
        /// slots 0–6 map in order to fields LedLightData0–6.
        /// </summary>
        public WheelbaseLedLightDataStructContainer(WheelbaseLedLightDataContainer container)
        {
            WheelbaseLedLightData[] ledLightdataArr = container.GetLedLightDataArray();

            LedLightData0 = ledLightdataArr[0];

            LedLightData1 = ledLightdataArr[1];

            LedLightData2 = ledLightdataArr[2];

            LedLightData3 = ledLightdataArr[3];

            LedLightData4 = ledLightdataArr[4];

            LedLightData5 = ledLightdataArr[5];

            LedLightData6 = ledLightdataArr[6];
        }
    }


}
