using System.Collections.Generic;
using QuavaVex.Services;
using DeepCopy;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using UnityEngine;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Buffer of simple led color objects that given back to the mediator when its passed from the current active profile.
    /// also good for locking and unlocking a buffer during transmissions.
    ///
    /// This is used in a base class for the subdevices so that its easy to get and set leds in them. There should not be two
    /// different sets of implementations.
    /// </summary>
    [System.Serializable]
    public class LedColorBuffer
    {
        private List<SimDeviceLed> _colors;
        
        /// <summary>
        /// Constructor that is for use with the new device led designs
        /// Each led is deep copied into the buffer.
        /// </summary>
        public LedColorBuffer(List<SimDeviceLed> deviceLeds)
        {
            _colors = new List<SimDeviceLed>();
            // A null list gives an empty buffer, so every later index check fails and nothing is
            // written.
            if (deviceLeds == null) return;
            for (int i = 0; i < deviceLeds.Count; i++)
            {
                SimDeviceLed colourData = deviceLeds[i];
                // Each LED is copied so that edits to the buffer never reach the caller's LEDs.
                _colors.Add(DeepCopier.Copy(colourData));
            }
        }
        
        /// <summary>
        /// Constructor that is for use with the older style device led handling using HIO_LEd objects
        /// </summary>
        public LedColorBuffer(List<HIO_LED> deviceLeds)
        {
            _colors = new List<SimDeviceLed>();
            if (deviceLeds == null) return;
            for (int i = 0; i < deviceLeds.Count; i++)
            {
                // Older LED objects are converted into new SimDeviceLed instances, which also
                // keeps the buffer apart from the source list.
                SimDeviceLed colourData = new SimDeviceLed(deviceLeds[i]);
                _colors.Add(colourData);
            }
        }


        public void SetColorInfo(int index, Color color, int priorityLevel)
        {
            // An index outside the buffer is reported and ignored, so callers never see an
            // exception.
            if (index < 0 || index >= _colors.Count)
            {
                ErrorInformer.AddErrorWithTrace("Incorrect index " + index + ", for led color buffer with count " + _colors.Count); 
                return;
            }
            
            _colors[index].Color = color;
            _colors[index].ColorPriority = priorityLevel;
        }
        

        public int GetLedColorPriority(int index)
        {
            if (index < 0 || index >= _colors.Count)
            {
                ErrorInformer.AddErrorWithTrace("Incorrect index " + index + ", for led color buffer with count " + _colors.Count);
                // An index outside the buffer returns int.MaxValue, which is higher than any real
                // priority.
                return int.MaxValue;
            }
            return _colors[index].ColorPriority;
        }

        public List<SimDeviceLed> GetBuffer()
        {
            // The live list is returned, not a copy, so callers can change this buffer through it.
            return _colors;
        }

        public int GetBufferSize()
        {
            return _colors.Count;
        }

        public void CopyColorsFromBuffer(LedColorBuffer buffer)
        {
            List<SimDeviceLed> bufferAsList = buffer.GetBuffer();
            // Only min(own count, source count) LEDs are copied; for example, with 10 here and 6
            // in the source, LEDs 6 to 9 are left unchanged.
            for (int i = 0; i < _colors.Count; i++)
            {
                if (i >= bufferAsList.Count) break;
                _colors[i].SetData(bufferAsList[i]);
            }
        }

        //set while the buffer is being transmitted
        public bool isBeingTransmitted = false;
    }
}
