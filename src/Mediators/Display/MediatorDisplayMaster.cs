/*
 * Bridges the connected SimSports display and the app. It tracks which display is attached, pushes
 * the profile brightness to it, owns the touch input service and feeds rendered camera frames into
 * a conversion job. Device-change events only set a flag, and FixedUpdate turns the flag into one
 * coroutine run. That run swaps the display, waits for a queued marker command, rebuilds touch
 * input and reports the device as Added or Removed. Start builds a pixel index map and registers
 * the render callback. Static accessors reach buffers, timing data and touch subscription through
 * the singleton instance.
 */
using System;
using System.Diagnostics;
using QuavaVex.Services.Display;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Display;
using QuavaVex.SimSportsDevices.Manager;
using MyBox;
using ServicesAndManagers;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace Mediators.Display
{
    public class MediatorDisplayMaster : SingletonMonoBehaviour<MediatorDisplayMaster>
    {
        public int displayTransmissionWaitTimeBetweenParts = 10;
        
        /// <summary>
        /// Frames are only converted while one of the two test flags is set.
        /// </summary>
        [SerializeField] public bool TestDisplayRenderTransmission;
        [SerializeField] public bool TestDisplayRenderTransmissionOnce;
        [SerializeField] public bool NoImageTransmission;

        [SerializeField] public bool LogImagePrepTimes;
        [SerializeField] public bool LogTransmitTimes;
        
        [SerializeField] private TouchInputService touchInputService;

        [SerializeField] private bool enableTouchVisualizer = false;
        [ConditionalField(nameof(enableTouchVisualizer))] [SerializeField]
        private TouchInputVisualizer touchInputVisualizer;

        /// <summary>
        /// Two bytes are reserved for each of the 800×480 pixels, matching the one ushort per pixel
        /// in convertedColors.
        /// </summary>
        private DoubleBuffer<byte> doubleBuffer = new DoubleBuffer<byte>(new byte[bufferWidth * bufferHeigth * 2]);
        private UnityEngine.Color[] texture2DColors = new UnityEngine.Color[bufferSize];

        private const int bufferWidth = 800;
        private const int bufferHeigth = 480;
        /// <summary>
        /// Equals bufferWidth * bufferHeigth (800 × 480).
        /// </summary>
        private const int bufferSize = 384000;
        
        private Texture2D _texture2D;
        private Rect renderTextureRect;

        public double transmitTimeLastImage = 0;
        public uint timeSinceLastDisplayBufferSwap = 0;
        
        public static DoubleBuffer<byte> DoubleBuffer => Instance.doubleBuffer;
        public int displayBufferSelect = 0;

        public static DateTime TimeLastImageProcessed;
        public static DateTime TimeLastDisplayTransmissionStart;
        public static DateTime TimeLastDisplayTransmissionEnd;
        public static TimeSpan TimeSpanLastDisplayTransmissionEnd;
        public static uint FrameCount;

        public static SimSportsDisplay SimSportsDisplay => Instance.simSportsDisplay;

        private SimSportsDisplay simSportsDisplay;

        /// <summary>
        /// Holds the frame currently being read by the scheduled conversion job.
        /// </summary>
        [NativeDisableContainerSafetyRestriction] private NativeArray<UnityEngine.Color32> _nativeArray;
        private ushort[] convertedColors;
        public static ushort[] ConvertedColors => Instance.convertedColors;

        private AsyncGPUReadbackRequest currentReadbackRequest;
        private bool usingNativeArray;
        private int frameCountLastRequest;
        /// <summary>
        /// Maps a column-by-column pixel order onto row-major indices. It is filled once in Start.
        /// </summary>
        private int[] indexMap;

        public static int[] IndexMap => Instance.indexMap;

        private DisplayConversionJob _displayConversionJob;
        private JobHandle _displayConversionJobHandle;
        
        public static Stopwatch Stopwatch => Instance._stopwatch;
        private Stopwatch _stopwatch = new Stopwatch();
        private long[] times = new long[10];
        
        public static long[] Times => Instance.times;

        private Stopwatch _stopwatchTimeBetweenFrames = new Stopwatch();

        private void Awake()
        {
            // The handler only sets a flag, and the display swap runs later from FixedUpdate.
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
            FrameCount = 0;
        }

        private void Start()
        {
            indexMap = new int[bufferSize];
            
            var maxRows = bufferWidth;
            var maxCols = bufferHeigth;

            var indexMapOld = 0;
            // indexMap[x * 480 + y] = y * 800 + x. For example, entry 1 (x 0, y 1) holds 800, and
            // entry 480 (x 1, y 0) holds 1.
            for (var width = 0; width < maxRows; width++)
            {
                for (var heigth = 0; heigth < maxCols; heigth++)
                {
                    var index = (heigth * maxRows) + width;
                    
                    indexMap[indexMapOld] = index;
                    indexMapOld += 1;
                }
            }

            convertedColors = new ushort[indexMap.Length];

            _displayConversionJob = new DisplayConversionJob();

            // Each frame rendered by the RTTDisplay camera passes its colour array to
            // ConvertImageAndSendToDisplay.
            CameraRenderer.AddAsyncRenderAction(
                (cam, index) =>
                {
                    ConvertImageAndSendToDisplay(cam.buffer.GetNativeArray(index));
                },
                CameraRendererCameraIdentifier.RTTDisplay
            );
        }

        private void FixedUpdate()
        {
            // The flag is cleared before the coroutine starts, so several events before the next
            // fixed step lead to a single run.
            if (_displayChangeDetected)
            {
                _displayChangeDetected = false;
                StartCoroutine(CO_SetSimSportsSportsDisplay());
            }
        }
        
        private void Update()
        {
            // Until a display is adopted, no status polling and no touch updates happen.
            if (simSportsDisplay == null) return;

            // The service's logging switch follows the inspector toggle.
            if (!LogTransmitTimes.Equals(simSportsDisplay.DisplayCommunicationService.logTransmitTimes))
            {
                simSportsDisplay.DisplayCommunicationService.logTransmitTimes = LogTransmitTimes;
            }

            // Status is requested every frame while a display is assigned.
            simSportsDisplay.DisplayCommunicationService.GetStatusWithAction(true);

            touchInputService.Update();
        }
        
        /// <summary>
        /// Picks up the connected display, applies the current profile to it and waits until the display
        /// has processed the profile commands before touch input is set up again.
        /// </summary>
        private System.Collections.IEnumerator CO_SetSimSportsSportsDisplay()
        {
            var displays = GlobalDeviceManager.GetAllDevicesOfType<SimSportsDisplay>(false);

            // When no display is left, Removed is reported for the previous display, and touch
            // input is released.
            if (displays.Count == 0)
            {
                // display got removed
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsDisplay, DeviceChangedEventType.Removed);
                touchInputService.Dispose();
                simSportsDisplay = null;
                yield break;
            }
            
            // The same display, matched by hash id, means nothing to redo. Only the first reported
            // display is ever used.
            if (simSportsDisplay != null && displays[0].GetDeviceHashId() == simSportsDisplay.GetDeviceHashId())
            {
                yield break;
            }

            simSportsDisplay = displays[0];
            
            ApplyCurrentProfileToDisplay();
            var profileApplied = false;
            // The marker's callback sets profileApplied, which ends the wait below.
            simSportsDisplay.DisplayCommunicationService.AddDummyCommandToQueue(
                () =>
                {
                    profileApplied = true;
                }
            );
            
            // The pattern also fails on null, so a disconnect or a missing display ends the wait
            // instead of looping forever.
            while (!profileApplied && simSportsDisplay is { connected: true })
            {
                yield return new WaitForEndOfFrame();
            }

            // Set display setting to profile values
            ProfileManagerHandler.Display.UpdateOrAddProfile(ProfileManagerHandler.Display.GetCurrentProfile(), false);
            
            // The old service is disposed before a new one is bound to the adopted display.
            touchInputService.Dispose();
            touchInputService = new TouchInputService(simSportsDisplay);
            
            if (Application.isEditor && enableTouchVisualizer)
            {
                touchInputVisualizer.SubscribeToDisplayMediatorInput();
            }

            // Added is only reported if the display is still connected after the wait.
            if (simSportsDisplay is { connected: true })
            {
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsDisplay, DeviceChangedEventType.Added);
            }
        }
        
        bool _displayChangeDetected;
        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
        {
            // Only display-type devices trigger a re-check.
            if (e.deviceIdentifier.DeviceType == SimDeviceType.Display)
            {
                _displayChangeDetected = true;
            }
        }
        
        private void ApplyCurrentProfileToDisplay()
        {
            var profile = ProfileManagerHandler.Display.GetCurrentProfile();
            
            var brightnessFromDisplay = simSportsDisplay.Brightness;
            // The display's raw brightness is normalized against the range 0–1000 so it can be
            // compared with the profile value.
            var normalizedBrightnessFromDisplay = NormalizationUtil.GetNormalizedValue(brightnessFromDisplay, 0, 1000, false, false);
            
            var profileDisplayBrightness = profile.GetSerializablesSingle().displayBrightness;
            
            // A new brightness is sent only when the profile has the backlight on and the values
            // differ by more than 0.001, for example 0.5 against 0.8. An exact match with the
            // backlight on sends nothing.
            if (Math.Abs(profileDisplayBrightness - normalizedBrightnessFromDisplay) > 0.001
                && profile.GetSerializablesSingle().displayBacklightState)
            {
                // The profile value is converted back to the raw range 1–1000 before sending.
                var rawBrightness = (ushort)NormalizationUtil.GetRawValue(profileDisplayBrightness, 1, 1000, true);
                simSportsDisplay.DisplayCommunicationService.SetDisplayBrightnessWithAction(rawBrightness);
            }
            else if (brightnessFromDisplay > 0
                     && !profile.GetSerializablesSingle().displayBacklightState)
            {
                // Reached when the profile turns the backlight off while the display still reports
                // a brightness above 0.
                simSportsDisplay.DisplayCommunicationService.SetDisplayBacklightStateWithAction(false);
            }
        }

        private void ConvertImageAndSendToDisplay(NativeArray<UnityEngine.Color32> colors)
        {
            if (!Application.isPlaying) return;

            // Frames are skipped unless a test flag is set and the display is connected and ready
            // for images.
            if (!TestDisplayRenderTransmission && !TestDisplayRenderTransmissionOnce) return;
            
            var display = SimSportsDisplay;

            if (display == null
                || !display.connected
                || !display.ReadyToTransmitImages) return;
            
            // A still-running previous job is finished first, so its input array is not replaced
            // while the job reads it.
            if (!_displayConversionJobHandle.IsCompleted)
            {
                _displayConversionJobHandle.Complete();
            }

            _nativeArray = colors; 
            
            _displayConversionJob = new DisplayConversionJob(_nativeArray);
            
            // The job is scheduled and not awaited. The next frame completes it if it is still
            // running.
            _displayConversionJobHandle = _displayConversionJob.Schedule();
            
            _stopwatchTimeBetweenFrames.Reset();
        }
        
        public static ColorBuffer<byte> GetBufferForTransmission()
        {
            return Instance.doubleBuffer.GetBufferForTransmission();
        }

        public static long GetStopwatchMillisecondsAndRestart(Stopwatch stopwatch)
        {
            // Returns the time since the previous restart, so repeated calls measure consecutive
            // intervals.
            var time = stopwatch.ElapsedMilliseconds;
            stopwatch.Restart();
            return time;
        }

        public static void SubscribeToTouchInput(Action<TouchInput> action)
        {
            // Requires touchInputService to be assigned, unlike unsubscribing, which tolerates
            // null.
            Instance.touchInputService.AddActionToList(action);
        }
        
        public static void UnsubscribeFromTouchInput(Action<TouchInput> action)
        {
            Instance.touchInputService?.RemoveActionFromList(action);
        }
    }
}
