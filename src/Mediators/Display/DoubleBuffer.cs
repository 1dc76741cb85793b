/*
 * Keeps two deep-copied arrays of color data, so one can be filled while the other is handed out
 * for transmission. DoubleBuffer starts with slot 0 as the write target and slot 1 as the one
 * offered. GetBufferForTransmission marks the offered ColorBuffer as in transmission. SwapBuffer
 * exchanges the two roles only while the offered buffer is unmarked. Writers reach the current
 * array through GetBuffer and SetColorInfo, and FrameCount travels with each ColorBuffer so a
 * reader can tell which frame the offered one holds.
 */
using System;
using UnityEngine;

namespace Mediators.Display
{
    public class ColorBuffer<T>
    {
        private readonly T[] _colors;
        public           bool isBeingTransmitted;
        public readonly int  index;

        public ColorBuffer(T[] bufferData, int bufferIndex)
        {
            _colors = new T[bufferData.Length];
            for (var i = 0; i < bufferData.Length; i++)
            {
                var temp = bufferData[i];
                // Each element goes through DeepCopier, so the two buffers built from the same
                // source array don't share element objects.
                _colors[i] = DeepCopy.DeepCopier.Copy(temp);
            }

            index = bufferIndex;
        }

        public void SetColorInfo(int index, T colorData)
        {
            // An out-of-range index is reported through ErrorInformer and the write is skipped,
            // leaving the array unchanged.
            if (index < 0 || index >= _colors.Length)
            {
                QuavaVex.Services.ErrorInformer.AddErrorWithTrace($"Incorrect index {index}, for color buffer with count {_colors.Length}", null);
                return;
            }
            _colors[index] = colorData;
        }

        public T[] GetBuffer()
        {
            // Returns the live array, not a copy, so changes made through it land directly in this
            // buffer.
            return _colors;
        }

        public uint FrameCount;
    }
    
    public class DoubleBuffer<T>
    {
        private readonly    System.Collections.Generic.List<ColorBuffer<T>> _buffers;
        private             ColorBuffer<T>                          _bufferBeingWrittenTo;
        private             bool                                    _bufferSelect;

        public DoubleBuffer(T[] obj)
        {
            _buffers = new System.Collections.Generic.List<ColorBuffer<T>>
            {
                new ColorBuffer<T>(obj, 0),
                new ColorBuffer<T>(obj, 1)
            };

            _bufferBeingWrittenTo = GetBuffer(_bufferSelect);
        }

        /// <summary>
        /// Should be called when transmitter is done with the to be transmitted buffer. Buffer status and buffer deep copy may have a race condition.
        /// </summary>
        public void SwapBuffer()
        {
            // Example: with _bufferSelect false, slot 0 is written and slot 1 is offered. If slot
            // 1 is marked, nothing flips and writing stays on slot 0. Otherwise the selection
            // flips, slot 1 becomes the write target and slot 0 is offered.
            var bufferAvailableForTransmission = GetBuffer(!_bufferSelect);
            if (!bufferAvailableForTransmission.isBeingTransmitted)
            {
                _bufferSelect = !_bufferSelect;
            }

            _bufferBeingWrittenTo = bufferAvailableForTransmission.isBeingTransmitted ? GetBuffer(_bufferSelect) : bufferAvailableForTransmission;

        }

        private ColorBuffer<T> GetBuffer(bool bufferSelector)
        {
            return bufferSelector ? _buffers[1] : _buffers[0];
        }

        public ColorBuffer<T> GetBuffer()
        {
            return _bufferBeingWrittenTo;
        }

        public void SetBuffer(ColorBuffer<T> buffer)
        {
            // Replaces whichever slot is the current write target; the offered slot is left alone.
            if (_bufferSelect)
            {
                _buffers[1] = buffer;
            }
            else
            {
                _buffers[0] = buffer;
            }

            _bufferBeingWrittenTo = buffer;
        }

        public ColorBuffer<T> GetBufferForTransmission()
        {
            var bufferAvailableForTransmission = GetBuffer(!_bufferSelect);
            bufferAvailableForTransmission.isBeingTransmitted = true;
            return bufferAvailableForTransmission;
        }

        public uint GetFrameCountFromAvailableBuffer()
        {
            return GetBuffer(!_bufferSelect).FrameCount;
        }
    }
}
