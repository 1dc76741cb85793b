using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using UnityEngine;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Use this if we have a full led buffer that needs to be sent while profiles are being edited.
    /// </summary>
    public class LedColorDoubleBuffer
    {
        private List<LedColorBuffer> _buffers;

        //used to pick the buffer that is actually being written to.
        private LedColorBuffer _bufferBeingWrittenTo;
        private bool _bufferSelect;

        /// <summary>
        /// Constructor that is for use with the new device led designs
        /// </summary>
        public LedColorDoubleBuffer(List<SimDeviceLed> deviceLeds)
        {
            _buffers = new List<LedColorBuffer>
            {
                new LedColorBuffer(deviceLeds),
                new LedColorBuffer(deviceLeds),
            };
            // _bufferSelect starts false, so writing starts on buffer 0 and buffer 1 is the one
            // handed out for transmission.
            _bufferBeingWrittenTo = GetBuffer(_bufferSelect);
        }
        
        /// <summary>
        /// Constructor that is for use with the older style device led handling using HIO_LEd objects
        /// </summary>
        public LedColorDoubleBuffer(List<HIO_LED> deviceLeds)
        {
            _buffers = new List<LedColorBuffer>
            {
                new LedColorBuffer(deviceLeds),
                new LedColorBuffer(deviceLeds),
            };
            _bufferBeingWrittenTo = GetBuffer(_bufferSelect);
        }
        
        //swap buffer. if the other buffer is not being used for transmission the swap is successful
        //and that buffer becomes the one being written to.
        //otherwise we remain on the current buffer and wait until the transmission is complete to try again.
        public void SwapBuffer()
        {
            // The flip is skipped while the other buffer is flagged as transmitting; whoever sends
            // it must clear the flag before a swap can succeed.
            LedColorBuffer newBuffer = GetBuffer(!_bufferSelect);
            //check this current waiting transmit status. if its busy, set the buffer select the same, otherwise flip it.
            if(!newBuffer.isBeingTransmitted)
                _bufferSelect = !_bufferSelect;
            // On a failed swap the write target stays on the current buffer.
            _bufferBeingWrittenTo = newBuffer.isBeingTransmitted ? GetBuffer(_bufferSelect) : newBuffer;
        }

        private LedColorBuffer GetBuffer(bool bufferSelector)
        {
            //assume that we are using the buffer select numbers properly.
            if (!bufferSelector) return _buffers[0];
            //if buffer select is 1 then use that
            return _buffers[1];
        }

        public void SetColorInfo(int index, Color color, int priorityLevel = 0)
        {
            _bufferBeingWrittenTo.SetColorInfo(index, color, priorityLevel);
        }

        public int GetLedColorPriority(int index)
        {
            return _bufferBeingWrittenTo.GetLedColorPriority(index);
        }

        //get the buffer that is being written to - this is NOT the transmission mode for grabbing colors when being sent
        //dont mess up the profiles!
        public LedColorBuffer GetBuffer()
        {
            return _bufferBeingWrittenTo;
        }
        
        //set the buffer being written to.
        public void SetBuffer(LedColorBuffer buffer)
        {
            // Replaces the slot currently selected for writing, so the transmit slot is never
            // touched.
            if (_bufferSelect) _buffers[1] = buffer;
            else _buffers[0] = buffer;
            _bufferBeingWrittenTo = buffer;
        }

        public LedColorBuffer GetBufferForTransmission()
        {
            //if we swap this buffer as we are using it, we will not get a double buffer.
            //check with methods first if we dont call a swap after.
            var buffer = GetBuffer(!_bufferSelect);
            //this method is used to get the buffer for transmissions only, so flag it as being transmitted.
            buffer.isBeingTransmitted = true;
            return buffer;
        }
    }
}
