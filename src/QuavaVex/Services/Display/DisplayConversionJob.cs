/*
 * Copies a frame of Unity colors, converts them to RGB555 through an index map, and publishes the
 * result into the back half of a shared double buffer before swapping. All state except the copied
 * input comes from the statically imported MediatorDisplayMaster members: stopwatch, timing slots,
 * converted array, frame counter and display service. Timings for conversion and copy are written
 * to Times[2] and Times[3] and can be logged after transmission is requested.
 */
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Mediators.Display;
using static Mediators.Display.MediatorDisplayMaster;

namespace QuavaVex.Services.Display
{
    public readonly struct DisplayConversionJob : IJob
    {
        /// <summary>
        /// The job owns this TempJob copy, and the attribute frees it when the job completes, so
        /// the caller's buffer can be reused at once.
        /// </summary>
        [DeallocateOnJobCompletion]
        private readonly NativeArray<Color32> _tempBuffer;


        public DisplayConversionJob(NativeArray<Color32> colorBuffer)
        {
            _tempBuffer = new NativeArray<Color32>(colorBuffer, Allocator.TempJob);
        }

        public void Execute()
        {
            Stopwatch.Restart();

            ConverterUtil.ConvertUnityColor32ArrToRgb555ArrWithIndexMap(
                    _tempBuffer,
                    ConvertedColors,
                    IndexMap);
            
            Times[2] = GetStopwatchMillisecondsAndRestart(Stopwatch);

            var doubleBuffer = DoubleBuffer.GetBuffer();
            
            // The byte count is Length * 2 because each RGB555 entry occupies two bytes.
            Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(ConvertedColors, 0), doubleBuffer.GetBuffer(),
                0, ConvertedColors.Length * 2);

            Times[3] = GetStopwatchMillisecondsAndRestart(Stopwatch);
            // The frame number is stamped before the swap, so it travels with the buffer that
            // becomes current.
            doubleBuffer.FrameCount = FrameCount++;

            DoubleBuffer.SwapBuffer();

            TimeLastImageProcessed = System.DateTime.Now;

            // send image to device
            if (!MediatorDisplayMaster.Instance.NoImageTransmission)
            {
                SimSportsDisplay?.DisplayCommunicationService?.SendImageToDisplayWithAction();
            }

            // logging
            if (MediatorDisplayMaster.Instance.LogImagePrepTimes)
            {
                ErrorInformer.AddMessage("Image conversion times: " +
                                         $"Convert colors: {Times[2]} | " +
                                         $"Bit shift: {Times[3]} | " +
                                         $"Transmit time last: {MediatorDisplayMaster.Instance.transmitTimeLastImage}");
            }

            // Cleared on every run, so a one-shot test render ends after the first processed
            // frame.
            MediatorDisplayMaster.Instance.TestDisplayRenderTransmissionOnce = false;
        }
    }
}
