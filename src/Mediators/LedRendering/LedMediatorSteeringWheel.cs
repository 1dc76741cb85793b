/*
 * Drives the LEDs of connected steering wheels from several layered color sources and hands the
 * result to each wheel for sending. Start builds, for every serialized wheel layout, an index map
 * from LED position to a pixel of the RTTWheel render texture, and registers an async readback
 * that copies that texture into _nativeArray. A device-added event calls SetUpForNewWheel, which
 * creates the double buffer, the RPM and game-data priority handlers and a debug texture for the
 * new wheel. Update turns flags raised by wheel events into mode changes, advances a shared tween
 * clock, and calls RenderColorsToDevice. That method writes layers by rising priority, applies
 * zone brightness, swaps the double buffer and tells the wheel to send. The transmit side collects
 * the swapped buffer through GetBufferForTransmission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using QuavaVex.Services;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using Assets.Race_Hub_Scripts.Services.SimData;
using Display;
using Display.Profile;
using Mediators.Display;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using ServicesAndManagers;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Mediators.LedRendering
{
/// <summary>
/// Singleton MonoBehaviour; most members are static and reach per-wheel state through Instance, so
/// Instance must exist before any static entry point is called.
/// </summary>
public class LedMediatorSteeringWheel : SingletonMonoBehaviour<LedMediatorSteeringWheel> {
        /// <summary>
        /// Gets _texture2D as its main texture each time a wheel with a known layout is set up, so
        /// the debug LED picture can be shown on it.
        /// </summary>
        [SerializeField] Material materialrenderVizualization;

        [SerializeField] private double minSumOfColorChannels = 0.23;

        /// <summary>
        /// Multiply a layout's LED coordinates when the debug texture is painted at the end of
        /// RenderColorsToDevice; they do not affect the index maps used to sample the render
        /// texture.
        /// </summary>
        [SerializeField] private float scalerWheelMapX = 1;
        [SerializeField] private float scalerWheelMapY = 1;

        /// <summary>
        /// Period in seconds of the shared tween clock. Blink and pit-limiter tweens get
        /// tweenTimeCurrent, so this sets how fast they cycle.
        /// </summary>
        [SerializeField] private float tweenRunTime = 10;
        /// <summary>
        /// Fraction from 0 to 1 of tweenRunTime, recomputed each Update; for example 2.5 s into a
        /// 10 s period gives 0.25.
        /// </summary>
        [SerializeField] private float tweenTimeCurrent = 10f;

        /// <summary>
        /// Debug picture of the LED colors, one pixel per LED; it is recreated at render-texture
        /// size for every new wheel with a known layout.
        /// </summary>
        Texture2D _texture2D;

        /// <summary>
        /// Per-channel threshold: a sampled pixel whose red, green and blue are all below this
        /// color's channels is written as black.
        /// </summary>
        [SerializeField] private Color clearColor;

        /// <summary>
        /// CPU copy of the RTTWheel render texture as width*height pixels in row-major order,
        /// filled by the async readback callback and read through indexMap. The attribute turns off
        /// Unity's container safety checks for this field.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<Color32> _nativeArray;

        /// <summary>
        /// One handler per LED in HIODevice.LEDsRPM, in the same order, used in Color control mode;
        /// SetRpmLed relies on index i here matching LEDsRPM[i].
        /// </summary>
        List<RpmLedColorPriorityHandler> _rpmLedPriorities = new List<RpmLedColorPriorityHandler>();
        /// <summary>
        /// Handlers built from the wheel's auto-control RPM LED group, used in Preset and
        /// SimControl modes.
        /// </summary>
        List<RpmLedColorPriorityHandler> _rpmLedPrioritiesAutoMode = new List<RpmLedColorPriorityHandler>();
        /// <summary>
        /// For the current wheel, maps an LED's Index to a pixel index in _nativeArray; kept from
        /// the previous wheel when the new wheel has no matching layout.
        /// </summary>
        private int[] indexMap;

        /// <summary>
        /// Layouts set in the inspector; each one gives pixel positions for LEDs, an offset, and
        /// the wheel type, classes and display flag it applies to.
        /// </summary>
        [SerializeField] private SteeringWheelLayoutAndLedMap[] WheelLedMaps;
        private static readonly Array WheelTypes = Enum.GetValues(typeof(SimDeviceWheelType));
        /// <summary>
        /// Every SimDeviceClass value except the last one returned by Enum.GetValues, taken with
        /// the range [..^1].
        /// </summary>
        private static readonly SimDeviceClass[] WheelClasses = ((SimDeviceClass[]) Enum.GetValues(typeof(SimDeviceClass)))[..^1];
        /// <summary>
        /// Recomputed by CheckMediatorState on every render and selects which layers are written;
        /// serialized so it can be watched in the inspector.
        /// </summary>
        [SerializeField] LedMediatorState mediatorState;

        /// <summary>
        /// Seconds into the current tween period; Update wraps it with a modulo so it stays below
        /// tweenRunTime.
        /// </summary>
        [SerializeField] private float timeSinceLastReset;

        /// <summary>
        /// Replaced by SetClearColorArray with width*height default colors, which are all-zero
        /// (transparent black) in Unity, and used to wipe the debug texture.
        /// </summary>
        private Color[] clearTextureColorArr = {Color.black};

        /// <summary>
        /// The wheel that gets the full layered rendering; it is null after removal, which makes
        /// RenderColorsToDevice return early.
        /// </summary>
        private SimSportsSteeringWheel steeringWheel;
        /// <summary>
        /// Layout matched by type, class and display in GetWheelLedMap; null when none matches, and
        /// SetUpForNewWheel then stops before building priorities and the texture.
        /// </summary>
        [SerializeField] private SteeringWheelLayoutAndLedMap currentWheelLedMaps;
        /// <summary>
        /// Keys are LED indexes into the wheel's LED list; in debug mode each value list is
        /// appended to the top-level composite of that LED.
        /// </summary>
        [FormerlySerializedAs("gameDataPriorities")] [SerializeField]private List<SerializableKeyValuePair<int, List<LedColorPriorityHandler>>> gameDataPrioritiesDebug;
        /// <summary>
        /// Copied from the wheel's LedDataHolder in Update and used to choose between
        /// _rpmLedPriorities and _rpmLedPrioritiesAutoMode and the RPM data source.
        /// </summary>
        public static RpmLedControlMode RpmLedControlMode;
        /// <summary>
        /// True while the wheel's OspMode is anything other than Off; it gates the blink layer in
        /// SetColorsOnRpmLeds.
        /// </summary>
        public static bool OSPBlinkEnabled;

        /// <summary>
        /// Direct lights an RPM LED fully or not at all; Smooth hands the raw RPM value to the
        /// LED's tween, whose range comes from RecalculateRpmLedSmoothModeValues.
        /// </summary>
        [SerializeField] private RpmLedRenderMode _rpmLedRenderMode;
        /// <summary>
        /// Demo values used in the Menu state when no sim runs; the RPM value stands in for live
        /// data and the pit-limiter flag forces the pit layer.
        /// </summary>
        public static float RpmLedDemoVal;
        public static bool RpmLedDemoPitLimiter;
        /// <summary>
        /// When set, its flag colors are painted on the flag LEDs at priority 150 in the Menu
        /// state.
        /// </summary>
        public static FlagLightSetupItemHandler FlagLedDemoItemHandler;
        /// <summary>
        /// Max acts as the "no demo flag" value; any other value forces the matching flag priority
        /// to show on flag composites.
        /// </summary>
        public static FIA_Flags FlagLedDemoIdentifier = FIA_Flags.Max;

        /// <summary>
        /// Zone brightness factors from the LED profile, multiplied into colors by
        /// ApplyBrightnessToColors; 1 leaves colors unchanged.
        /// </summary>
        public static float brightnessRpmLeds = 1f;
        public static float brightnessButtonLeds = 1f;
        public static float brightnessFlagLeds = 1f;

        /// <summary>
        /// Per composite that has LEDs, a list of priority handlers kept in descending priority
        /// order; SetColorsFromGameDataPriorities uses the first active one. A composite without
        /// LEDs has no key, so indexing it throws.
        /// </summary>
        private Dictionary<IHumanInterfaceObjectComposite, List<LedColorPriorityHandler>> _dictGameDataPriorities;
        /// <summary>
        /// Created per wheel from its LED list; layers write through SetColorInfo, and
        /// RenderColorsToDevice swaps it once per frame.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;
        /// <summary>
        /// Cached result of _ledColorDoubleBuffer.GetBuffer(), refreshed after each swap;
        /// brightness, the input-layer priority check and the debug texture read it.
        /// </summary>
        private LedColorBuffer _ledColorBuffer;
        /// <summary>
        /// When true the RPM LEDs take the shared-memory colors at priority 300 and the normal RPM
        /// layers are skipped.
        /// </summary>
        private bool useSimHubForRevLeds;
        private bool useSimHubForFlagLeds;
        /// <summary>
        /// 15 and 6 entries of 4 bytes each, filled with exactly 60 and 24 bytes by
        /// GetSimHubLedsColors.
        /// </summary>
        private readonly Color32[] _ledColorsSimHubRev = new Color32[15];
        private readonly Color32[] _ledColorsSimHubFlag = new Color32[6];

        // Render to all wheels stuff
        private Dictionary<int, LedColorDoubleBuffer> dictDoubleBuffers = new Dictionary<int, LedColorDoubleBuffer>();

        /// <summary>
        /// Built in Start with one entry per (layout type, class, display) combination; a later
        /// layout listing the same combination overwrites the earlier entry.
        /// </summary>
        private Dictionary<WheelIdentifierRecord, SteeringWheelLayoutAndLedMap> dictWheelMaps =
            new Dictionary<WheelIdentifierRecord, SteeringWheelLayoutAndLedMap>();

        /// <summary>
        /// One render-only buffer per distinct wheel identity among the extra wheels, so wheels of
        /// the same kind share one render pass.
        /// </summary>
        private Dictionary<WheelIdentifierRecord, LedColorDoubleBuffer> dictDoubleBuffersRenderOnly =
            new Dictionary<WheelIdentifierRecord, LedColorDoubleBuffer>();

        /// <summary>
        /// When set, every other connected wheel also gets the render-texture colors after the main
        /// wheel is done.
        /// </summary>
        [SerializeField] private bool renderToAllWheels;
        /// <summary>
        /// useDebugWheel asks for a fake wheel while debugging; usingDebugWheel records that the
        /// current wheel is that fake one, which skips the input layer, the LED state change and,
        /// outside the editor, transmission.
        /// </summary>
        [SerializeField] private bool useDebugWheel;
        [SerializeField] private bool usingDebugWheel;

        /// <summary>
        /// Set each frame in SetColorsOnRpmLeds; true only when the RPM value came from the
        /// original normalized data path.
        /// </summary>
        [SerializeField] private bool rpmControlIsAuto;

        /// <summary>
        /// In the editor, stops sends for the debug wheel.
        /// </summary>
        [SerializeField] private bool stopTransmissions;

        /// <summary>
        /// Raised by wheel event handlers and consumed on the next Update, so the follow-up work
        /// runs inside the frame loop.
        /// </summary>
        private bool _steeringWheelRpmControlModeChanged;
        private bool _smoothTransitionModeChanged;
        private bool _steeringWheelShiftLightDropdownSettingChanged;
        [SerializeField] private bool logFps;

        /// <summary>
        /// Static counters for the per-second call count that RenderColorsToDevice logs when logFps
        /// is set.
        /// </summary>
        private static int _countThisSec;
        private static float _timeAtSecCountStart;
        /// <summary>
        /// Ensures the "not rendering" and "rendering again" messages are each logged once per
        /// change instead of every frame.
        /// </summary>
        private bool loggedNoRender;
        private int skipCounter;

        /// <summary>
        /// Updated on every send and on device changes; Update compares it against a 2 second
        /// limit.
        /// </summary>
        private DateTime timeLastRender = DateTime.Now;
        private int framesToSkip = 60;

        /// <summary>
        /// Reused list of identities already rendered this frame, cleared at the start of
        /// SetColorBuffersForExtraWheels.
        /// </summary>
        private List<WheelIdentifierRecord> wheelIdentifierRecordsTemp = new List<WheelIdentifierRecord>();

        /// <summary>
        /// Camera rendering stays off until a wheel is added. The native array must exist before
        /// the readback callback is registered, and index maps are built for every layout up front
        /// because they only depend on texture width.
        /// </summary>
        private void Start() {
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheel, false);
            var maxArrayLength = 0;
            var renderTexture = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).renderTexture;
            var texWidth = renderTexture.width;
            // Sized from the render texture; the readback callback copies into it with
            // NativeArray.CopyFrom, which throws if the source length differs.
            _nativeArray = new NativeArray<Color32>(renderTexture.width * renderTexture.height, Allocator.Persistent);
            foreach (var wheel in WheelLedMaps) {
                // Get max array length
                if (wheel.wheelLedMap.Length > maxArrayLength)
                    maxArrayLength = wheel.wheelLedMap.Length;

                // For example, with width 256 an LED at (10, 3) and offset (2, 1) becomes pixel 4
                // * 256 + 12 = 1036.
                CreateIndexMapForWheelLayout(texWidth, wheel);
            }

            timeSinceLastReset = 0;
            _dictGameDataPriorities = new Dictionary<IHumanInterfaceObjectComposite, List<LedColorPriorityHandler>>();

            dictWheelMaps.Clear();
            dictDoubleBuffersRenderOnly.Clear();

            foreach (var wheel in WheelLedMaps) {
                foreach (var wheelClass in wheel.wheelTypes) {
                    // A layout that lists several classes gets one dictionary entry per class, all
                    // pointing at the same layout object.
                    dictWheelMaps[new WheelIdentifierRecord(wheel.wheelLayoutType, wheelClass, wheel.withDisplay)] =
                        wheel;
                }
            }

            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            // Every async readback of the RTTWheel camera replaces the contents of _nativeArray,
            // which the render-texture layer samples.
            CameraRenderer.AddAsyncRenderAction((cam, index) => SetNativeArrayAsync(cam.buffer.GetNativeArray(index)),
                CameraRendererCameraIdentifier.RTTWheel);
        }

        private void Update() {
            // The tween clock runs on frame time, so blink speed follows game time rather than
            // wall-clock time.
            timeSinceLastReset += Time.deltaTime;

            // Reset value to avoid error spam pops of desync
            if (timeSinceLastReset > tweenRunTime)
                timeSinceLastReset %= tweenRunTime;

            // For example, tweenRunTime 10 and timeSinceLastReset 12 wraps to 2 and gives 0.2.
            tweenTimeCurrent = timeSinceLastReset / tweenRunTime;

            // Control-mode change: copy the mode, recompute auto-mode tween ranges and push the
            // shared-memory usage state. These handlers read steeringWheel, so a flag must not be
            // left raised once the wheel is null.
            if (_steeringWheelRpmControlModeChanged) {
                _steeringWheelRpmControlModeChanged = false;
                RpmLedControlMode = steeringWheel.LedDataHolder.RpmLedControlMode;
                SetRpmLedAutoValues();
                SetSimHubLedUsageInSharedMemory();
            }

            // Only the Color-mode handler list gets new smooth ranges here; the auto list is
            // recomputed on control-mode changes.
            if (_smoothTransitionModeChanged) {
                _smoothTransitionModeChanged = false;
                _rpmLedRenderMode = steeringWheel.LedDataHolder.SmoothTransitionMode
                    ? RpmLedRenderMode.Smooth
                    : RpmLedRenderMode.Direct;
                RecalculateRpmLedSmoothModeValues(_rpmLedPriorities);
            }

            if (_steeringWheelShiftLightDropdownSettingChanged) {
                _steeringWheelShiftLightDropdownSettingChanged = false;

                // Shift-light setting SIMHUB makes the RPM LEDs take shared-memory colors, and the
                // usage state is pushed again.
                useSimHubForRevLeds =
                    Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSetting ==
                    ShiftLightDropdownSettings.SIMHUB;
                SetSimHubLedUsageInSharedMemory();
            }

            // Wall-clock seconds since the last send, used for the stalled-render warning.
            var timeSinceLastRender = DateTime.Now.Subtract(timeLastRender).TotalSeconds;

            bool cameraRendererValid = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).RenderAllowed;

            // Logs once when the camera is allowed to render but nothing has been sent for 2
            // seconds, and once more when sending resumes.
            if (cameraRendererValid && timeSinceLastRender >= 2 && !loggedNoRender) {
                loggedNoRender = true;
                ErrorInformer.AddErrorMessage($"Steering wheel rendering is not running while it should | {MediatorDisplayMaster.FrameCount}");
            }
            else if (loggedNoRender && timeSinceLastRender < 2) {
                loggedNoRender = false;
                ErrorInformer.AddErrorMessage($"Steering wheel is rendering again | {MediatorDisplayMaster.FrameCount}");
            }

            // Nothing is rendered or sent until the photosensitivity warning has been accepted.
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
                RenderColorsToDevice();
        }

        /// <summary>
        /// Takes zone brightness from the current LED profile when its serializables exist, and
        /// turns on shared-memory flag colors only when FLAGLEDMODEALL is 2. The shared-memory
        /// usage state itself is pushed by SetSimHubLedUsageInSharedMemory, which this method does
        /// not call.
        /// </summary>
        private void OnProfileChange() {
            var profileManagerProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            var ledSerializables = profileManagerProfile.GetSerializablesSingle();

            if(ledSerializables != null && !ledSerializables.IsNull()) {
                brightnessButtonLeds = ledSerializables.steeringwheelBrightnessZoneButtons;
                brightnessRpmLeds = ledSerializables.steeringwheelBrightnessZoneRev;
                brightnessFlagLeds = ledSerializables.steeringwheelBrightnessZoneFlag;
            }

            // Check current wheel for SimHub flag usage
            var flagLedModeAll = profileManagerProfile.TryGetIntKey(CarAssistMenuStates.FLAGLEDMODEALL);
            useSimHubForFlagLeds = flagLedModeAll == 2;
        }

        /// <summary>
        /// The three handlers below only raise flags; Update does the work.
        /// </summary>
        private void OnSteeringWheelRpmModeChanged(object sender, EventArgs args) {
            _steeringWheelRpmControlModeChanged = true;
        }

        private void OnSmoothTransitionModeChanged(object sender, EventArgs args) {
            _smoothTransitionModeChanged = true;
        }

        private void OnShiftLightDropDownSettingChanged(object sender, EventArgs args) {
            _steeringWheelShiftLightDropdownSettingChanged = true;
        }

        /// <summary>
        /// The mode argument is ignored; the current OspMode is read from the wheel instead.
        /// </summary>
        private void OnOSPModeChanged(object sender, OSPModeType mode) {
            OSPBlinkEnabled = Instance.steeringWheel.LedDataHolder.OspMode != OSPModeType.Off;
        }

        /// <summary>
        /// Ignores every device type other than steering wheels. On add, the camera is allowed to
        /// render and the current wheel is set up; on remove, steeringWheel is cleared so rendering
        /// stops.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs) {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.SteeringWheel) return;

            var deviceAdded = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;

            // Make sure we don't have the error shine just because no users is using the wheel
            timeLastRender = DateTime.Now;

            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheel, deviceAdded);

            if (deviceAdded)
                SetUpForNewWheel(MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel());
            else
                steeringWheel = null;
        }

        /// <summary>
        /// Moves all per-wheel state to a new wheel: the buffers, layout, event wiring, render mode
        /// and, when a layout matches, the priorities, the debug texture and, if needed, a
        /// generated LED map. It is called from OnDeviceChanged and for the debug wheel.
        /// </summary>
        public static void SetUpForNewWheel(SimSportsSteeringWheel steeringWheel) {
            if (Instance.steeringWheel != null) {
                // Only the RPM-mode and shift-light handlers are removed from the previous wheel
                // here.
                Instance.steeringWheel.LedDataHolder.RpmModeChangedEvent -= Instance.OnSteeringWheelRpmModeChanged;
                Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSettingChangedEvent -=
                    Instance.OnShiftLightDropDownSettingChanged;
            }

            // The buffer is sized from the new wheel's LED list, so it must be replaced before any
            // layer writes for this wheel.
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(steeringWheel.HIODevice.LEDs);
            Instance.steeringWheel = steeringWheel;

            // Update LED render layout
            Instance.currentWheelLedMaps = GetWheelLedMap(steeringWheel.GetSteeringWheelIdentifier());
            Instance.usingDebugWheel = false;
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            // Keeps the previous index map when no layout matched.
            Instance.indexMap = Instance.currentWheelLedMaps?.indexMap ?? Instance.indexMap;

            // Add events and OnUpdate functionality
            Instance.steeringWheel.LedDataHolder.RpmModeChangedEvent += Instance.OnSteeringWheelRpmModeChanged;
            Instance.steeringWheel.LedDataHolder.SmoothTransitionModeChangedEvent +=
                Instance.OnSmoothTransitionModeChanged;
            Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSettingChangedEvent +=
                Instance.OnShiftLightDropDownSettingChanged;
            Instance.steeringWheel.LedDataHolder.OSPModeChangedEvent += Instance.OnOSPModeChanged;
            // Runs the handler once so OSPBlinkEnabled reflects the new wheel before its first
            // change event.
            Instance.OnOSPModeChanged(null, Instance.steeringWheel.LedDataHolder.OspMode);
            bool smoothTransitionMode = steeringWheel.LedDataHolder.SmoothTransitionMode;

            Instance._rpmLedRenderMode =
                smoothTransitionMode
                    ? RpmLedRenderMode.Smooth
                    : RpmLedRenderMode.Direct;

            // Forces the next Update to reapply the control mode and shift-light setting for this
            // wheel.
            Instance._steeringWheelRpmControlModeChanged = true;
            Instance._steeringWheelShiftLightDropdownSettingChanged = true;

            // Clears stale shared-memory rev colors from the previous wheel.
            for (int i = 0; i < Instance._ledColorsSimHubRev.Length; i++)
                Instance._ledColorsSimHubRev[i] = new Color32();

            // Without a layout, the priority lists, debug texture and generated map keep their
            // previous contents.
            if (Instance.currentWheelLedMaps == null)
                return;

            Instance.SetRpmLedPrioritiesFromNewWheel();
            FillGameDataPrioritiesForNewWheel();
            var renderTexture = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).renderTexture;

            // The old texture is destroyed before a new one is made, so textures do not pile up as
            // wheels change.
            if (Instance._texture2D != null)
                Destroy(Instance._texture2D);

            // RGBA32 without mipmaps and with point filtering, so each LED stays one sharp pixel
            // in the debug view.
            Instance._texture2D =
                new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false) {
                    filterMode = FilterMode.Point
                };

            Instance.materialrenderVizualization.mainTexture = Instance._texture2D;

            Instance.SetClearColorArray();

            // Reset wheel led map for wheels without defined map
            if (Instance.currentWheelLedMaps.wheelLedMap.Length == 0) {
                // A layout with no LED positions gets them from the device geometry, and its index
                // map is rebuilt. This writes into the shared layout object, so later wheels
                // matching the same layout reuse the generated map.
                Instance.currentWheelLedMaps.wheelLedMap =
                    CreateLedMapFromHIODevice(steeringWheel.HIODevice,
                        new Vector2Int(renderTexture.width, renderTexture.height));
                CreateIndexMapForWheelLayout(renderTexture.width, Instance.currentWheelLedMaps);
            }
        }

        /// <summary>
        /// Moves LED positions from device coordinates centred on the device to a corner origin,
        /// then scales them to texture pixels. For example, device size (200, 100), texture (400,
        /// 200) and LED (-50, 10) give ((-50 + 100) * 2, (10 + 50) * 2) = (100, 120).
        /// </summary>
        private static Vector2Int[] CreateLedMapFromHIODevice(HIO_Device device, Vector2Int renderTextureSize) {
            Vector2Int[] mapInRenderTextureSize = new Vector2Int[device.LEDs.Count];
            float halfWidth = device.Size.x / 2;
            float halfHeight = device.Size.y / 2;

            float deviceMapTexturePixelRatioX = renderTextureSize.x / device.Size.x;
            float deviceMapTexturePixelRatioY = renderTextureSize.y / device.Size.y;

            for (int i = 0; i < device.LEDs.Count; i++) {
                HIO_LED led = device.LEDs[i];
                // The int casts truncate toward zero, so fractional pixel positions round down for
                // positive values.
                Vector2Int ledToCurrMapResolution = new Vector2Int(
                    (int) ((led.Position.x + halfWidth) * deviceMapTexturePixelRatioX),
                    (int) ((led.Position.y + halfHeight) * deviceMapTexturePixelRatioY));
                mapInRenderTextureSize[i] = ledToCurrMapResolution;
            }

            return mapInRenderTextureSize;
        }

        /// <summary>
        /// Turns each (x, y) position plus the layout offset into a row-major pixel index y *
        /// maxWidth + x, in the same order as the LED map. maxWidth must be the width of the
        /// texture that _nativeArray mirrors.
        /// </summary>
        private static void CreateIndexMapForWheelLayout(int maxWidth,
            SteeringWheelLayoutAndLedMap wheelLayoutAndLedMap) {
            wheelLayoutAndLedMap.indexMap = new int[wheelLayoutAndLedMap.wheelLedMap.Length];
            int i = 0;

            // Go through LEDS in original order
            for (var ledPosition = 0; ledPosition < wheelLayoutAndLedMap.indexMap.Length; ledPosition++) {
                var adjustedY = wheelLayoutAndLedMap.wheelLedMap[ledPosition].y +
                                wheelLayoutAndLedMap.wheelLedMapOffset.y;
                var adjustedX = wheelLayoutAndLedMap.wheelLedMap[ledPosition].x +
                                wheelLayoutAndLedMap.wheelLedMapOffset.x;
                var adjustedIndex = adjustedY * maxWidth + adjustedX;

                wheelLayoutAndLedMap.indexMap[i] = adjustedIndex;
                i++;
            }
        }

        /// <summary>
        /// Gives every composite that has LEDs an empty priority list; SetFlagLedPriority, the
        /// debug path and SetColorsFromGameDataPriorities all index the dictionary by these
        /// composites.
        /// </summary>
        private static void FillGameDataPrioritiesForNewWheel() {
            Dictionary<IHumanInterfaceObjectComposite, List<LedColorPriorityHandler>> gameDataPriorities =
                Instance._dictGameDataPriorities;

            gameDataPriorities.Clear();

            foreach (var composite in Instance.steeringWheel.HIODevice.Composites)
                if (composite.HIO_LEDs.Count != 0)
                    gameDataPriorities.Add(composite, new List<LedColorPriorityHandler>());

            // In debug mode the inspector's test priorities are added on top.
            if (DebugManager.IsDebugging)
                FillGameDataPrioritiesWithDebugPriorities();
        }

        /// <summary>
        /// Keys at or beyond the LED count are skipped, as are LEDs without a parent composite. The
        /// loop climbs parents until it reaches a composite whose parent is not a composite, and
        /// that composite's list receives the values unsorted.
        /// </summary>
        private static void FillGameDataPrioritiesWithDebugPriorities() {
            foreach (var debugKeyValuePair in Instance.gameDataPrioritiesDebug) {
                if (debugKeyValuePair.Key < Instance.steeringWheel.HIODevice.LEDs.Count) {
                    var compositeToUse = Instance.steeringWheel.HIODevice.LEDs[debugKeyValuePair.Key].ParentComposite;

                    if (compositeToUse == null)
                        continue;

                    while (compositeToUse.Parent is IHumanInterfaceObjectComposite parentParent)
                        compositeToUse = parentParent;

                    Instance._dictGameDataPriorities[compositeToUse].AddRange(debugKeyValuePair.Val);
                }
            }
        }

        private void SetClearColorArray() {
            // One entry per texture pixel, so SetPixels can wipe the whole debug texture in one
            // call.
            Instance.clearTextureColorArr = new Color[_texture2D.width * _texture2D.height];
        }

        private void SetRpmLedPrioritiesFromNewWheel() {
            ResetRpmLedPriorities();
        }

        /// <summary>
        /// Rebuilds both handler lists from the wheel's current LEDs, dropping any earlier colors
        /// or ranges.
        /// </summary>
        public static void ResetRpmLedPriorities() {
            Instance._rpmLedPriorities =
                Instance.CreateNewRpmLedPriorities(Instance.steeringWheel.HIODevice.LEDsRPM);
            Instance._rpmLedPrioritiesAutoMode =
                Instance.CreateNewRpmLedPriorities(Instance.steeringWheel.LedDataHolder.GetRpmLedGroupAutoControl());
        }

        /// <summary>
        /// Handlers keep the order of rpmLeds, and smooth ranges are computed before the list is
        /// returned. An empty rpmLeds list makes that range step throw, because Min has no element
        /// to return.
        /// </summary>
        private List<RpmLedColorPriorityHandler> CreateNewRpmLedPriorities(List<HIO_RPMLED> rpmLeds) {
            List<RpmLedColorPriorityHandler> result = new List<RpmLedColorPriorityHandler>();

            for (int i = 0; i < rpmLeds.Count; i++) {
                var rpmLed = rpmLeds[i];
                var rpmColorPriorityHandler = CreateRpmLedColorPriorityHandler(rpmLed);

                result.Add(rpmColorPriorityHandler);
            }

            RecalculateRpmLedSmoothModeValues(result);

            return result;
        }

        /// <summary>
        /// Builds three layers per RPM LED, read by SetColorsOnRpmLeds: steady color on normalized
        /// RPM at 150, blink color at 151, and pit-limiter blink at 152 with a slower time scale of
        /// 3.
        /// </summary>
        private RpmLedColorPriorityHandler CreateRpmLedColorPriorityHandler(HIO_RPMLED rpmLed) {
            LedColorPriorityHandler activeLedPriority = CreateRpmLedPriorityHandler(rpmLed.ColorActive,
                Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.RpmNormalized,
                150,
                TweenType.LINEAR,
                6);

            LedColorPriorityHandler blinkLedPriority = CreateRpmLedPriorityHandler(rpmLed.ColorBlink,
                Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.RpmNormalized,
                151, TweenType.BLINK, 6);

            LedColorPriorityHandler pitLimiterLedPriority = CreateRpmLedPriorityHandler(rpmLed.ColorActive,
                Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.PitLimiter,
                152, TweenType.BLINK, 3);

            // If its an odd number on VisualMapping it should get a inverted tween (since these are side to side)
            pitLimiterLedPriority._tweenDataHandler.tween.invertTween = (rpmLed.VisualMapping.Index & 1) == 1;

            // The three layers are stored under their RpmLedDataPriorityIndex keys; every later
            // lookup uses these keys.
            RpmLedColorPriorityHandler rpmLedColorPriorityHandler = new RpmLedColorPriorityHandler {
                rpmLed = rpmLed, ledPriorities =
                {
                    [RpmLedDataPriorityIndex.RpmNormActive] = activeLedPriority,
                    [RpmLedDataPriorityIndex.RpmNormBlink] = blinkLedPriority,
                    [RpmLedDataPriorityIndex.PitLimiter] = pitLimiterLedPriority
                }
            };
            return rpmLedColorPriorityHandler;
        }

        /// <summary>
        /// Copies only the colors from the LED definition; tweens and smooth ranges stay as they
        /// are.
        /// </summary>
        private static void UpdateRpmLedRpmLedColorPriorityHandler(HIO_RPMLED rpmLed,
            RpmLedColorPriorityHandler priorityHandler) {
            priorityHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive].color = rpmLed.ColorActive;
            priorityHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormBlink].color = rpmLed.ColorBlink;
            priorityHandler.ledPriorities[RpmLedDataPriorityIndex.PitLimiter].color = rpmLed.ColorActive;
        }

        /// <summary>
        /// Wraps a color in a priority handler driven by float game data that counts as active at
        /// 1. Its tween time is normalized, and blink tweens get the given time scale.
        /// </summary>
        private LedColorPriorityHandler CreateRpmLedPriorityHandler(Color color,
            Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier dataId,
            int priorityLevel, TweenType tweenType, int blinkTimescale) {
            PrioritizedTweenDataHandler prioritizedTweenDataHandler = new PrioritizedTweenDataHandler {
                dataPriorityType = DataPriorityType.GameData,
                DataType = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataType.Float,
                identifierGameData = dataId,
                activeValue = 1f,
                priorityLevel = priorityLevel,
                tweenType = tweenType
            };

            // Force tween to create tween instance for blink/linear
            prioritizedTweenDataHandler.OnAfterDeserialize();

            if (tweenType == TweenType.BLINK)
                prioritizedTweenDataHandler.tween.timeScale = blinkTimescale;

            prioritizedTweenDataHandler.tween.normalizeTweenTime = true;

            LedColorPriorityHandler result = new LedColorPriorityHandler {
                color = color,
                overrideColorStyle = true
            };

            result.SetTweenDataHandler(prioritizedTweenDataHandler);

            return result;
        }

        /// <summary>
        /// Refreshes one RPM LED's colors from its definition and, in Smooth mode, recomputes the
        /// ranges. Indexes at or above LedCountUsedRev are reported instead of applied.
        /// </summary>
        public static void SetRpmLed(int rpmIndex) {
            if (Instance.steeringWheel != null
                && rpmIndex >= Instance.steeringWheel.LedCountUsedRev)
                ErrorInformer.AddErrorMessage(
                    $"The rpm index {rpmIndex} is out of range {Instance.steeringWheel.LedCountUsedRev}.");
            else {
                UpdateRpmLedRpmLedColorPriorityHandler(Instance.steeringWheel.HIODevice.LEDsRPM[rpmIndex],
                    Instance._rpmLedPriorities[rpmIndex]);

                if (Instance._rpmLedRenderMode == RpmLedRenderMode.Smooth)
                    RecalculateRpmLedSmoothModeValues(Instance._rpmLedPriorities);
            }
        }

        /// <summary>
        /// Refreshes every RPM LED, recomputes both range sets, and reapplies the shift-light
        /// choice and shared-memory usage; it does nothing without an instance and wheel.
        /// </summary>
        public static void SetAllRpmLeds() {
            if (Instance == null || Instance.steeringWheel == null)
                return;

            for (int i = 0; i < Instance.steeringWheel.HIODevice.LEDsRPM.Count; i++) {
                SetRpmLed(i);
            }

            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPriorities);
            SetRpmLedAutoValues();

            Instance.useSimHubForRevLeds = Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSetting ==
                                           ShiftLightDropdownSettings.SIMHUB;

            Instance.SetSimHubLedUsageInSharedMemory();
        }

        public static void SetRpmLedAutoValues () {
            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPrioritiesAutoMode);
        }

        private void SetSimHubLedUsageInSharedMemory() {
            // Usage is reported as on when either the flag or the rev LEDs take shared-memory
            // colors.
            var ledDataUsaga = useSimHubForFlagLeds || useSimHubForRevLeds;

            SimHubDataHandler.SetLedDataUsageState(ledDataUsaga);
        }

        /// <summary>
        /// Direct mode returns the lowest ActiveLimit; Smooth returns the lowest tween range start,
        /// which for the first LED lies one step below its limit. For limits 0.5 and 0.6 that is
        /// 0.5 in Direct and 0.4 in Smooth.
        /// </summary>
        public static float GetLowestRpmLedActiveValue() {
            List<RpmLedColorPriorityHandler> priorityHandlers = GetRpmLedPriorityHandlersForCurrentControlMode();

            switch (Instance._rpmLedRenderMode) {
                case RpmLedRenderMode.Direct:
                    return priorityHandlers.Min(x => x.rpmLed.ActiveLimit);
                case RpmLedRenderMode.Smooth:
                    return priorityHandlers.Min(x => x.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween
                        .normalizationRangeMin);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Smooth range ends equal ActiveLimit, so both modes return the largest ActiveLimit.
        /// </summary>
        public static float GetHighestRpmLedActiveValue() {
            List<RpmLedColorPriorityHandler> priorityHandlers = GetRpmLedPriorityHandlersForCurrentControlMode();

            switch (Instance._rpmLedRenderMode) {
                case RpmLedRenderMode.Direct:
                    return priorityHandlers.Max(x => x.rpmLed.ActiveLimit);
                case RpmLedRenderMode.Smooth:
                    return priorityHandlers.Max(x => x.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween
                        .normalizationRangeMax);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static (float minRange, float maxRange) GetRpmLedActiveMinMaxValues() {
            return (minRange: GetLowestRpmLedActiveValue(),
                maxRange: GetHighestRpmLedActiveValue());
        }

        /// <summary>
        /// Gives each LED's steady-color tween a range from the previous distinct limit to its own.
        /// The lowest LED starts one step below itself, that step being the gap to the next higher
        /// limit, clamped to 0..1. For limits 0.5, 0.6, 0.7, 0.7 the ranges are [0.4, 0.5], [0.5,
        /// 0.6], and [0.6, 0.7] for both 0.7 LEDs, because IndexOf finds the first 0.7.
        /// </summary>
        private static void RecalculateRpmLedSmoothModeValues(List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers) {
            // Get next and before active values for transition
            var currentActiveValue = rpmLedColorPriorityHandlers.Min(x => x.rpmLed.ActiveLimit);

            // If every LED shares one limit this stays float.MaxValue, the subtraction goes far
            // below zero and the clamp gives a range starting at 0.
            var nextActiveValue = float.MaxValue;
            var usedActiveValues = new List<float>();

            foreach (var rpmLedHandler in rpmLedColorPriorityHandlers) {
                if (rpmLedHandler.rpmLed.ActiveLimit > currentActiveValue
                    && rpmLedHandler.rpmLed.ActiveLimit < nextActiveValue)
                    nextActiveValue = rpmLedHandler.rpmLed.ActiveLimit;

                usedActiveValues.Add(rpmLedHandler.rpmLed.ActiveLimit);
            }

            usedActiveValues.Sort();

            var valueBeforeActiveValue =
                Mathf.Clamp(currentActiveValue - (nextActiveValue - currentActiveValue), 0, 1);

            foreach (var rpmLedHandler in rpmLedColorPriorityHandlers) {
                var tweenHandler = rpmLedHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler
                    .tween;

                if (rpmLedHandler.rpmLed.ActiveLimit == currentActiveValue)
                    tweenHandler.normalizationRangeMin = valueBeforeActiveValue;
                else {
                    var indexOfCurrent = usedActiveValues.IndexOf(rpmLedHandler.rpmLed.ActiveLimit);
                    tweenHandler.normalizationRangeMin = usedActiveValues[indexOfCurrent - 1];
                }

                tweenHandler.normalizationRangeMax = rpmLedHandler.rpmLed.ActiveLimit;
            }
        }

        /// <summary>
        /// Color mode, and any mode not listed, uses the per-LED list; Preset and SimControl use
        /// the auto-control group.
        /// </summary>
        private static List<RpmLedColorPriorityHandler> GetRpmLedPriorityHandlersForCurrentControlMode() {
            return RpmLedControlMode switch {
                RpmLedControlMode.Color => Instance._rpmLedPriorities,
                RpmLedControlMode.Preset or RpmLedControlMode.SimControl => Instance
                    ._rpmLedPrioritiesAutoMode,
                _ => Instance._rpmLedPriorities
            };
        }

        /// <summary>
        /// Adds or replaces, on every flag LED, a bool priority for the given flag at priorityLevel
        /// + 150, using color i for flag LED i. For example, level 5 is stored as 155. Exactly 6
        /// colors are required, and the list is re-sorted so the highest priority stays first.
        /// </summary>
        public static void
            SetFlagLedPriority(
                FIA_Flags flagIdentifier, List<Color> flagColors,
                int priorityLevel) {
            GameDataWrapper.GameDataIdentifier gameDataId =
                GameDataWrapper.GameDataMediator.GetGameDataIdentifier(flagIdentifier, suppressErrors: false);

            if (flagColors.Count != 6) {
                ErrorInformer.AddErrorMessage("amount of colors is not corresponding to the amount of LEDS");
                return;
            }

            List<HIO_FlagLED> flagLeds = Instance.steeringWheel.HIODevice.LEDsFlag;
            for (int i = 0; i < flagLeds.Count; i++) {
                var composite = flagLeds[i];
                var gameDataPrioritiesList = Instance._dictGameDataPriorities[composite];

                // Check if we can just replace an existing one
                bool replaced = false;
                for (int j = 0; j < gameDataPrioritiesList.Count; j++) {
                    // An existing entry is replaced in place and the list is still re-sorted.
                    if (gameDataPrioritiesList[j]._tweenDataHandler.identifierGameData == gameDataId) {
                        gameDataPrioritiesList[j] = CreateFlagLedLedPriorityHandler(flagColors[i],
                            gameDataId, priorityLevel + 150); // add 150 for flag leds
                        replaced = true;
                        break;
                    }
                }

                if (!replaced)
                    gameDataPrioritiesList.Add(CreateFlagLedLedPriorityHandler(flagColors[i],
                        gameDataId, priorityLevel + 150));

                SortGameDataPrioritiesList(gameDataPrioritiesList);
            }
        }

        /// <summary>
        /// Same shape as the RPM handler, but driven by bool data with no tween, so the color is on
        /// whenever the flag is active.
        /// </summary>
        private static LedColorPriorityHandler CreateFlagLedLedPriorityHandler(Color color,
            Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier dataId,
            int priorityLevel) {
            PrioritizedTweenDataHandler prioritizedTweenDataHandler = new PrioritizedTweenDataHandler {
                dataPriorityType = DataPriorityType.GameData,
                DataType = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataType.Bool,
                identifierGameData = dataId,
                activeValue = 1f,
                priorityLevel = priorityLevel,
                tweenType = TweenType.NONE
            };

            // Force tween to create tween instance for blink/linear
            prioritizedTweenDataHandler.OnAfterDeserialize();

            LedColorPriorityHandler result = new LedColorPriorityHandler {
                color = color,
                overrideColorStyle = true
            };

            result.SetTweenDataHandler(prioritizedTweenDataHandler);

            return result;
        }

        /// <summary>
        /// Removes the special priority to shine LEDS
        /// </summary>
        /// <param name="flag"> The PRIO flag LED priority to Remove </param>
        public static void RemoveFlagLedPriority(FIA_Flags flag) {
            // Removes the first entry for the flag from each flag LED's list; removal keeps the
            // descending order, so no re-sort is needed.
            var gameDataId = GameDataWrapper.GameDataMediator.GetGameDataIdentifier(flag, suppressErrors: false);

            foreach (var composite in Instance.steeringWheel.HIODevice.LEDsFlag) {
                var gameDataPrioritiesList = Instance._dictGameDataPriorities[composite];

                for (int j = 0; j < gameDataPrioritiesList.Count; j++) {
                    if (gameDataPrioritiesList[j]._tweenDataHandler.identifierGameData == gameDataId) {
                        gameDataPrioritiesList.RemoveAt(j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The main wheel is matched by device hash id and gets its own buffer; extra wheels get
        /// the buffer made by RenderToAllOtherWheels; any other id gets null. A null steeringWheel
        /// makes the first comparison false.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission(int usbId) {
            if (usbId == Instance.steeringWheel?.GetDeviceHashId())
                return Instance._ledColorDoubleBuffer.GetBufferForTransmission();

            return Instance.dictDoubleBuffers.TryGetValue(usbId, out var doubleBuffer)
                ? doubleBuffer.GetBufferForTransmission()
                : null;
        }

        void SetNativeArrayAsync(NativeArray<Color32> colors) {
            // Runs on each readback; the latest frame replaces the previous one.
            _nativeArray.CopyFrom(colors);
        }

        /// <summary>
        /// Per frame it selects the mediator state, writes the layers for that state into the
        /// double buffer, mirrors them to other wheels if asked, scales by brightness, swaps and
        /// sends. In debug mode it also paints the debug texture.
        /// </summary>
        private void RenderColorsToDevice() {
            if (!Application.isPlaying)
                return;

            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
                return;

            // logs fps every second
            if (_timeAtSecCountStart == 0)
                _timeAtSecCountStart = Time.time;
            // Counts calls per wall second of game time and resets the counter once a second has
            // passed.
            _countThisSec++;
            if (Time.time - _timeAtSecCountStart >= 1f) {

                if (Instance.logFps)
                    ErrorInformer.AddMessage($"Steering Wheel LED FPS: {_countThisSec}");
                _timeAtSecCountStart = Time.time;
                _countThisSec = 0;
            }

            // While debugging with useDebugWheel and no real wheel, builds a fake wheel and marks
            // it connected, so the rest of the method runs without hardware.
            if (DebugManager.IsDebugging && useDebugWheel && steeringWheel == null) {
                steeringWheel = new SimSportsSteeringWheelForteFormula("test", default, default);
                SetUpForNewWheel(steeringWheel);
                steeringWheel.connected = true;
                Instance.usingDebugWheel = true;
            }

            // Make sure this wheel is using the correct led state
            if (steeringWheel is {connected: true}) {
                // Real wheels are put under external LED control before anything is written; a
                // disconnected or missing wheel ends the frame here.
                if (steeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL
                    && !Instance.usingDebugWheel)
                    steeringWheel.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE
                        .LED_EXTERNAL_CONTROL);
            }
            else
                return;

            CheckMediatorState();

            var currentDeviceClass = steeringWheel.GetDeviceIdentifier().DeviceClass;

            // Order matters: base colors first, then layers whose SetColorInfo calls use higher
            // priorities, so later steps can check what is already there.
            switch (Instance.mediatorState) {
                case LedMediatorState.Game:
                    SetBaseColors();

                    // If steering wheel does not have 2080 display or simhub is in control of leds - dont apply colors
                    if (ShouldApplyColorsFromRender(currentDeviceClass))
                        SetColorsFromRenderTextures(useBaseLayerColor: true);

                    SetColorsFromGameDataPriorities();
                    SetColorsFromActiveInputLayer();
                    SetColorsOnRpmLeds();
                    break;

                case LedMediatorState.Menu:
                    SetBaseColors();
                    SetColorsFromGameDataPriorities(true);
                    SetColorsFromActiveInputLayer();
                    SetColorsFromFlagLedDemoData();
                    SetColorsOnRpmLeds();
                    break;

                case LedMediatorState.Idle:
                    // Idle writes only render-texture colors, including on RPM and flag LEDs,
                    // because idleMode skips the visual-composite filter.
                    SetColorsFromRenderTextures(idleMode: true);
                    break;

                case LedMediatorState.IdleNoEffects:
                    SetBaseColors();
                    SetColorsFromActiveInputLayer();
                    break;

                case LedMediatorState.Quitting:
                    SetBaseColors();
                    // A new coroutine is started on each render call made in this state.
                    CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance.CO_waitForColorOnQuit());
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (Instance.renderToAllWheels)
                Instance.RenderToAllOtherWheels();

            // Scales the colors of the whole frame in place before the swap.
            ApplyBrightnessToColors(Instance._ledColorBuffer);

            Instance._ledColorDoubleBuffer.SwapBuffer();
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            // && binds tighter than ||: a real wheel is always sent; the debug wheel is sent only
            // in the editor and only while stopTransmissions is off.
            if (!Instance.usingDebugWheel || Application.isEditor && !Instance.stopTransmissions) {
                timeLastRender = DateTime.Now;

                steeringWheel.SetAllLedsWithAction(true);
            }

            if (GraphicsOptimization.graphicsUpdateNotNeeded)
                return;

            if (!DebugManager.IsDebugging)
                return;

            // Clear every pixel - but to a set clear color
            Instance._texture2D.SetPixels(Instance.clearTextureColorArr);

            var currentLedList = Instance._ledColorBuffer.GetBuffer();
            var currentWheelLedMap = Instance.currentWheelLedMaps.wheelLedMap;

            for (var i = 0; i < currentLedList.Count; i++) {
                var currentLed = currentLedList[i];

                Instance._texture2D.SetPixel(
                    (int) (currentWheelLedMap[currentLed.Index].x * Instance.scalerWheelMapX),
                    (int) (currentWheelLedMap[currentLed.Index].y * Instance.scalerWheelMapY), currentLedList[i].Color);
            }

            // Uploads the painted pixels so the material shows them.
            Instance._texture2D.Apply();
        }

        /// <summary>
        /// Returns false for the LaPrima and Initium classes. For other classes it returns true
        /// unless shared-memory colors are handling the wheel while the master state is not Game.
        /// </summary>
        private static bool ShouldApplyColorsFromRender(SimDeviceClass currentDeviceClass) {
            bool currentWheelCanUseSimHubLeds = IsSimHubHandlingSteeringWheel();

            // Some wheels have the ability to use LEDs differntly on the wheel.. (i.e. 2080 display.)
            var wheelUsessLedsDifferently = currentDeviceClass is SimDeviceClass.LaPrima or SimDeviceClass.Initium;

            var canApplyColors = (currentWheelCanUseSimHubLeds && LedMediatorMaster.MediatorStateCurrent == LedMediatorState.Game) || !currentWheelCanUseSimHubLeds;

            return !wheelUsessLedsDifferently && canApplyColors;
        }

        /// <summary>
        /// Menu wins while the wheel UI is open, no sim runs and the app is not quitting; otherwise
        /// shared-memory handling forces Game, and in all other cases the master state is used.
        /// </summary>
        private static void CheckMediatorState() {
            // Only apply menu colors if we are not running a sim and not quitting
            if (MediatorSteeringWheelMaster.WheelUiActive &&
                GlobalData.IsASimRunning == false &&
                !ApplicationQuitManager.IsQuitting)
                Instance.mediatorState = LedMediatorState.Menu;
            // SimHub has controll - Always use game data
            else if (IsSimHubHandlingSteeringWheel())
                Instance.mediatorState = LedMediatorState.Game;
            else
                Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
        }

        /// <summary>
        /// Copies rendered colours to every other connected wheel. The buffer for each wheel is
        /// shared by all wheels with the same type, class and display. A type with no layout entry
        /// gets a buffer that is not rendered into.
        /// </summary>
        private void RenderToAllOtherWheels() {
            List<SimSportsSteeringWheel> allDevicesOfType =
                GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheel>(false);
            // Removing the main wheel keeps it from being overwritten by the render-only colors.
            allDevicesOfType.Remove(steeringWheel);

            SetColorBuffersForExtraWheels(allDevicesOfType);

            foreach (var device in allDevicesOfType) {
                if (device.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL)
                    device.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE
                        .LED_EXTERNAL_CONTROL);

                int deviceHashId = device.GetDeviceHashId();

                // Each extra wheel has its own double buffer keyed by hash id, which
                // GetBufferForTransmission returns for that id.
                if (!dictDoubleBuffers.ContainsKey(deviceHashId))
                    dictDoubleBuffers[deviceHashId] = new LedColorDoubleBuffer(device.HIODevice.LEDs);

                var id = device.GetSteeringWheelIdentifier();

                // The render-only buffer for this wheel's identity always exists here, because
                // SetColorBuffersForExtraWheels created one for every device in the same list.
                dictDoubleBuffers[deviceHashId]
                    .SetBuffer(dictDoubleBuffersRenderOnly[
                        new WheelIdentifierRecord(id.SteeringWheelType, id.DeviceClass, id.HasDisplay)]
                        .GetBuffer());

                // Get the current ledbuffer and make it the new inputcolors
                dictDoubleBuffers[deviceHashId].SwapBuffer();

                device.SetAllLedsWithAction(true);
            }
        }

        /// <summary>
        /// Renders render-texture colors once per distinct wheel identity into a shared buffer,
        /// then scales every LED of it by the button brightness. An identity with no layout keeps a
        /// buffer that is created but never rendered.
        /// </summary>
        private void SetColorBuffersForExtraWheels(List<SimSportsSteeringWheel> steeringWheels) {
            wheelIdentifierRecordsTemp.Clear();

            foreach (var wheel in steeringWheels) {
                var id = wheel.GetSteeringWheelIdentifier();
                var idHashRecord = new WheelIdentifierRecord(id.SteeringWheelType, id.DeviceClass, id.HasDisplay);

                // no use rendering twice
                if (wheelIdentifierRecordsTemp.Contains(idHashRecord))
                    continue;

                wheelIdentifierRecordsTemp.Add(idHashRecord);

                if (!dictDoubleBuffersRenderOnly.ContainsKey(idHashRecord))
                    dictDoubleBuffersRenderOnly[idHashRecord] = new LedColorDoubleBuffer(wheel.HIODevice.LEDs);

                if (!dictWheelMaps.TryGetValue(idHashRecord, out var extraWheelMap))
                    continue;

                SetColorsFromRenderTextures(
                    idleMode: true,
                    doubleBuffer: dictDoubleBuffersRenderOnly[idHashRecord],
                    wheelMap: extraWheelMap,
                    useBaseLayerColor: false,
                    steeringWheel: wheel);

                foreach (var led in dictDoubleBuffersRenderOnly[idHashRecord].GetBuffer().GetBuffer())
                    led.Color *= brightnessButtonLeds;

            }
        }

        /// <summary>
        /// Writes each LED's parent default color, so LEDs no other layer touches this frame keep
        /// their default color.
        /// </summary>
        private static void SetBaseColors() {
            // Clear internal buffer to limit residual colors
            foreach (var composite in Instance.steeringWheel.HIODevice.Composites)
                foreach (var led in composite.HIO_LEDs)
                {
                    IHumanInterfaceObjectComposite parent = led.ParentComposite;
                    Instance._ledColorDoubleBuffer.SetColorInfo(led.IndexInternal, parent.ColorDefault);
                }
        }

        /// <summary>
        /// Writes a pressed-input color at 150 only where it differs from the default and no layer
        /// above 150 has claimed the LED. The priority is read from _ledColorBuffer while the write
        /// goes through the double buffer.
        /// </summary>
        private static void SetColorsFromActiveInputLayer() {
            if (Instance.usingDebugWheel)
                return;

            var currentLeds = Instance._ledColorBuffer.GetBuffer();
            foreach (var composite in Instance.steeringWheel.HIODevice.CompositeInputs) {
                foreach (var led in composite.HIO_LEDs)
                {
                    if (currentLeds[led.IndexInternal].ColorPriority > 150)
                        continue;

                    var inputComposite = (HumanInterfaceCompositeInput) led.ParentComposite;
                    var curColor = inputComposite.GetCurrentColor();// prefer illuminated color if available

                    if (curColor == inputComposite.ColorDefault)
                        continue;
                    
                    Instance._ledColorDoubleBuffer.SetColorInfo(led.IndexInternal, curColor, 150);
                }
            }
        }

        /// <summary>
        /// Chooses the RPM value by state and control mode, decides the blink state and publishes
        /// it, then writes one of three layers per RPM LED. When useSimHubForRevLeds is set, the
        /// shared-memory colors replace these layers.
        /// </summary>
        private static void SetColorsOnRpmLeds() {
            var rpmValue = 0f;
            var pitLimiterEnabled = GameDataWrapper.GameDataMediator.GetGameDataBool(GameDataWrapper.GameDataIdentifier.PitLimiter)
                                    && Instance.steeringWheel.LedDataHolder.pitLimiterEnabled;
            
            Instance.rpmControlIsAuto = false;
            var forceOspBlink = false;

            var currentMaxGears = GameDataWrapper.GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier.GearMax);
            var currentGear = GameDataWrapper.GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier.Gear);
            var gears5or6 = false;

            // Game, or Menu while a sim runs, reads live data: Color and Preset use RpmNormalized;
            // other modes use RpmOriginalNormalized and force 1.1 when the game reports the shift
            // point, above any normalized limit.
            if (Instance.mediatorState == LedMediatorState.Game ||
                (Instance.mediatorState == LedMediatorState.Menu && GlobalData.IsASimRunning))
                switch (RpmLedControlMode) {
                    case RpmLedControlMode.Color:
                    case RpmLedControlMode.Preset:
                        rpmValue = GameDataWrapper.GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier
                            .RpmNormalized);
                        break;
                    default:
                        gears5or6 = GameDataWrapper.GameDataMediator.GetGameDataBool(GameDataWrapper.GameDataIdentifier.OptimalShiftPoint);
                        rpmValue =  GameDataWrapper.GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier.RpmOriginalNormalized);                       
                        Instance.rpmControlIsAuto = true;
                        if (gears5or6)
                            rpmValue = 1.1f;
                        break;
                }
            else if (Instance.mediatorState == LedMediatorState.Menu) {
                rpmValue = RpmLedDemoVal;
                forceOspBlink = true;
            }

            List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers = GetRpmLedPriorityHandlersForCurrentControlMode();

            // Blink starts at the highest BlinkLimit unless the car is in its top gear. For
            // example, with a limit of 0.95 and RPM 0.97, gear 4 of 6 blinks and gear 6 of 6 does
            // not; a GearMax of 0 means the top gear is unknown, so it always blinks.
            if (!gears5or6) {
                float ospBlinkThreshold = rpmLedColorPriorityHandlers.Max(x => x.rpmLed.BlinkLimit);

                if (rpmValue >= ospBlinkThreshold && (currentGear < currentMaxGears || currentMaxGears == 0 || forceOspBlink))
                    gears5or6 = true;
            }
            

            // Published even when it is false, so readers of the LED dictionary see the blink end.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, gears5or6);

            // Set LEDs from sim hub
            if (Instance.useSimHubForFlagLeds || Instance.useSimHubForRevLeds)
                SetSimHubColorsOnRpmLeds(GetRpmLedPriorityHandlersForCurrentControlMode());

            // If we are relying on simhub for the rev leds - do not override SimHub input.
            if (Instance.useSimHubForRevLeds)
                return;

            for (var i = 0; i < rpmLedColorPriorityHandlers.Count; i++) {
                var rpmValueHandler = rpmLedColorPriorityHandlers[i];

                LedColorPriorityHandler ledPriority;

                float activeValue = rpmValueHandler.rpmLed.ActiveLimit;
                float valueToUse;

                // In pit mode we only show pit mode. In other cases use gear/driving normal.
                if (pitLimiterEnabled || RpmLedDemoPitLimiter) {
                    // The pit limiter overrides everything else and follows the shared tween clock
                    // rather than RPM.
                    ledPriority = rpmValueHandler.ledPriorities[RpmLedDataPriorityIndex.PitLimiter];
                    valueToUse = Instance.tweenTimeCurrent;
                }
                else if (OSPBlinkEnabled & gears5or6) {
                    ledPriority = rpmValueHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormBlink];
                    valueToUse = Instance.tweenTimeCurrent;
                }
                else {
                    ledPriority = rpmValueHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive];
                    valueToUse = GetTweenValueForRpmLed(rpmValue, activeValue);
                }

                // Only the group's first LED is checked, and >= lets the 150 steady layer override
                // input-layer colors also written at 150.
                if (ledPriority.PriorityLevel >= Instance._ledColorDoubleBuffer.GetLedColorPriority(rpmValueHandler
                        .rpmLed.HIO_LEDs[0].IndexInternal))
                    foreach (var ledInternal in rpmValueHandler.rpmLed.HIO_LEDs)
                        Instance._ledColorDoubleBuffer.SetColorInfo(
                            ledInternal.IndexInternal,
                            ledPriority.GetColor(valueToUse),
                            ledPriority.PriorityLevel);
            }
        }

        /// <summary>
        /// Copies the shared-memory colors, 60 bytes for 15 rev slots and 24 for 6 flag slots, and
        /// writes them at priority 300, above all other layers. Rev slot i goes to RPM handler i;
        /// flag slot i goes to the flag LED named by the layout's flagLedSimHubMap[i].
        /// </summary>
        private static void SetSimHubColorsOnRpmLeds(List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers) {
            // Get values from copy of shared memory
            GetSimHubLedsColors(Instance._ledColorsSimHubRev, 60, Instance._ledColorsSimHubFlag, 24);

            if (Instance.useSimHubForRevLeds) {
                for (int i = 0; i < rpmLedColorPriorityHandlers.Count; i++) {
                    foreach (var ledInternal in rpmLedColorPriorityHandlers[i].rpmLed.HIO_LEDs)
                        Instance._ledColorDoubleBuffer.SetColorInfo(
                            ledInternal.IndexInternal,
                            Instance._ledColorsSimHubRev[i],
                            300);
                }
            }

            if (!Instance.useSimHubForFlagLeds) return;
            var flagHioLedsForDevice = Instance.steeringWheel.HIODevice.LEDsFlag;
            for (int i = 0; i < flagHioLedsForDevice.Count; i++) {
                var simHubFlagMap = Instance.currentWheelLedMaps.flagLedSimHubMap[i];
                
                
                foreach (var ledInternal in flagHioLedsForDevice[simHubFlagMap].HIO_LEDs)
                    Instance._ledColorDoubleBuffer.SetColorInfo(
                        ledInternal.IndexInternal,
                        Instance._ledColorsSimHubFlag[i],
                        300);
            }
        }

        /// <summary>
        /// Direct returns 1 once RPM reaches the LED's limit, so limit 0.6 with RPM 0.62 gives 1
        /// and RPM 0.59 gives 0. Smooth passes RPM on unchanged for the tween to map into its
        /// range.
        /// </summary>
        private static float GetTweenValueForRpmLed(float rpmValue, float activeValue) {
            switch (Instance._rpmLedRenderMode) {
                case RpmLedRenderMode.Direct:
                    return rpmValue >= activeValue ? 1f : 0f;
                case RpmLedRenderMode.Smooth:
                    return rpmValue;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Paints demo flag color i on flag LED i at 150, and is used only in the Menu state.
        /// </summary>
        private static void SetColorsFromFlagLedDemoData()
        {
            if (FlagLedDemoItemHandler == null)
                return;

            var flagHioLedsForDevice = Instance.steeringWheel.HIODevice.LEDsFlag;

            for (int i = 0; i < flagHioLedsForDevice.Count; i++)
            {
                foreach (var led in flagHioLedsForDevice[i].HIO_LEDs)
                {
                    Instance._ledColorDoubleBuffer.SetColorInfo(
                        led.IndexInternal,
                         FlagLedDemoItemHandler.GetFlagLightColors()[i].Color,
                        150);
                }
            }
        }

        /// <summary>
        /// Samples the render texture for each transmitting LED of a wheel and writes it at
        /// priority 100. The defaults target the main wheel, its buffer and the current indexMap.
        /// The extra-wheel path passes its own layout, buffer and wheel.
        /// </summary>
        private static void SetColorsFromRenderTextures(bool idleMode = false,
            SteeringWheelLayoutAndLedMap wheelMap = null, LedColorDoubleBuffer doubleBuffer = null,
            bool useBaseLayerColor = false, SimSportsSteeringWheel steeringWheel = null) {
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
                return;

            // This is actually an indexMap from led position -> buffer position
            var indexMap = Instance.indexMap;

            // Change to current wheel LED map
            if (wheelMap != null)
                indexMap = wheelMap.indexMap;

            // Select the input layerbuffer or the custom buffer which holds the inputs
            LedColorDoubleBuffer ledBufferDouble = doubleBuffer ?? Instance._ledColorDoubleBuffer;

            // Select device LED layout
            if (steeringWheel == null)
                steeringWheel = Instance.steeringWheel;

            var listOfLeds = steeringWheel.HIODevice.LEDs;

            for (var ledPosition = 0; ledPosition < listOfLeds.Count; ledPosition++) {
                HIO_LED led = listOfLeds[ledPosition];

                if (!led.TransmitLed)
                    continue;
                
                // Outside idle mode, flag LEDs are skipped unless shared-memory flag colors are
                // on, and RPM LEDs unless shared-memory rev colors are on, so their own layers are
                // not overwritten.
                if (!idleMode)
                    if (led.ParentComposite is HumanInterfaceCompositeVisual compositeVisual &&
                        HIOVisualCompositeAllowsRenderTextureCheck(compositeVisual))
                        continue;

                // Black here means no fallback: a transparent pixel only falls back to the parent
                // default when useBaseLayerColor is set and that default is neither black nor
                // clear.
                Color parentColor = Color.black;

                // For the debug steering wheel dont render over base values/off state
                if (useBaseLayerColor)
                    parentColor = led.ParentComposite.ColorDefault;

                // Get cross referenced LED position (can be differently layed out .. different wheels)
                Color renderTextureColor = (Color) Instance._nativeArray[indexMap[led.Index]];

                if (renderTextureColor == Color.clear && parentColor != Color.black && parentColor != Color.clear)
                    renderTextureColor = parentColor;

                // For example, with clearColor (0.1, 0.1, 0.1), a pixel (0.05, 0.08, 0.2) is kept
                // because blue is not below 0.1.
                if (renderTextureColor.r < Instance.clearColor.r && 
                    renderTextureColor.g < Instance.clearColor.g && 
                    renderTextureColor.b < Instance.clearColor.b)
                    renderTextureColor = Color.black;

                // The buffer is written at the LED's list position, while the pixel is looked up
                // by led.Index.
                ledBufferDouble.SetColorInfo(ledPosition, renderTextureColor, 100);
            }
        }

        private static bool HIOVisualCompositeAllowsRenderTextureCheck(
            HumanInterfaceCompositeVisual compositeVisual)
        {
            // True for flag visuals while shared-memory flag colors are off, and for RPM visuals
            // while shared-memory rev colors are off.
            return (compositeVisual.VisualMapping.VisualType == SimDeviceVisualType.LEDFlag && !Instance.useSimHubForFlagLeds) ||
                   (compositeVisual.VisualMapping.VisualType == SimDeviceVisualType.LEDRPM && !Instance.useSimHubForRevLeds);
        }

        /// <summary>
        /// Copies raw bytes from the shared-memory areas into the two Color32 arrays; revSize and
        /// flagSize are byte counts, each equal to 4 times the array length. When the mapped file
        /// is closed the arrays keep their last contents.
        /// </summary>
        private static unsafe void GetSimHubLedsColors(Color32[] revBuffer, int revSize, Color32[] flagBuffer,
            int flagSize) {
            // Just stop reading the buffer if its not open.
            // This would just close and open it again on every update otherwise.
            if (SimHubDataHandler.MemoryMappedFileOpen is false)
                return;

            // set reading state = true during copy
            SimHubDataHandler.SetReadingState();

            SimHubDataHandler.GetBufferSelect();

            nint pointerToRevColors = Marshal.UnsafeAddrOfPinnedArrayElement(revBuffer, 0);
            Buffer.MemoryCopy((void*) SimHubDataHandler.GetPointerToRevData(),
                (void*) pointerToRevColors, revSize, revSize);

            nint pointerToFlagColors = Marshal.UnsafeAddrOfPinnedArrayElement(flagBuffer, 0);
            Buffer.MemoryCopy((void*) SimHubDataHandler.GetPointerToFlagData(),
                (void*) pointerToFlagColors, flagSize, flagSize);

            // set reading state = false after copy
            SimHubDataHandler.UnsetReadingState();
        }

        /// <summary>
        /// Returns the first layout matching type, class and display, or null when none matches.
        /// </summary>
        private static SteeringWheelLayoutAndLedMap GetWheelLedMap(SimSportsSteeringWheelIdentifier identifier) {
            return Instance.WheelLedMaps
                .FirstOrDefault(x => x.wheelLayoutType == identifier.SteeringWheelType
                                     && x.wheelTypes.Contains(identifier.DeviceClass)
                                     && x.withDisplay == identifier.HasDisplay);
        }

        /// <summary>
        /// Record equality compares all three fields by value, which the dictionaries and
        /// List.Contains rely on to treat wheels of the same kind as one key.
        /// </summary>
        private record WheelIdentifierRecord {
            public readonly SimDeviceWheelType WheelType;
            public readonly SimDeviceClass DeviceClass;
            public readonly bool WithDisplay;

            public WheelIdentifierRecord(SimDeviceWheelType wheelType, SimDeviceClass deviceClass, bool withDisplay) {
                WheelType = wheelType;
                DeviceClass = deviceClass;
                WithDisplay = withDisplay;
            }
        }

        /// <summary>
        /// For each composite with LEDs, walks its priorities from highest to lowest and paints the
        /// first active one, or the demo flag's entry on flag composites. With flagLedsOnly, a
        /// non-flag composite stops at its first entry whose identifier's numeric value is from 300
        /// up to 399.
        /// </summary>
        private static void SetColorsFromGameDataPriorities(bool flagLedsOnly = false) {
            var allComposites = Instance.steeringWheel.HIODevice.Composites;

            foreach (var composite in allComposites) {
                if (composite.HIO_LEDs.Count == 0)
                    continue;

                var gameDataPriorities = Instance._dictGameDataPriorities[composite];
                var isUsingFlagsDataPriority = false;

                foreach (var gameDataPriority in gameDataPriorities) {
                    bool isFlagLedComposite = composite is HumanInterfaceCompositeVisual visualComposite &&
                                              visualComposite.VisualMapping.VisualType == SimDeviceVisualType.LEDFlag;

                    if (flagLedsOnly && !isFlagLedComposite &&
                        (int) gameDataPriority._tweenDataHandler.identifierGameData >= 300 &&
                        (int) gameDataPriority._tweenDataHandler.identifierGameData < 400)
                        break;

                    if (isFlagLedComposite &&
                        FlagLedDemoIdentifier != FIA_Flags.Max &&
                        GameDataWrapper.GameDataMediator.GetFiaFlagsFromGameDataIdentifier(
                            gameDataPriority._tweenDataHandler.identifierGameData) == FlagLedDemoIdentifier)
                        isUsingFlagsDataPriority = true;

                    // this function updates active state
                    gameDataPriority.GetDataAndCheckIfActive();

                    // Tween Active?
                    if (gameDataPriority.IsActive || isUsingFlagsDataPriority) {
                        var colorToUse = gameDataPriority.GetColor(Instance.tweenTimeCurrent);

                        foreach (var ledInternal in composite.HIO_LEDs) {
                            // Stops at the first LED already holding a higher priority, leaving
                            // that LED and the rest of the composite as they are.
                            if (gameDataPriority.PriorityLevel <
                                Instance._ledColorDoubleBuffer.GetLedColorPriority(ledInternal.IndexInternal))
                                break;

                            Instance._ledColorDoubleBuffer.SetColorInfo(
                                index: ledInternal.IndexInternal,
                                colorToUse, gameDataPriority.PriorityLevel);
                        }

                        // Only the highest active priority is used per composite.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scales input LEDs by button brightness and RPM and flag visuals by their zone
        /// brightness, or everything by the idle brightness in Idle. Other visual types are left
        /// unchanged outside Idle. Unity's Color times float also scales alpha.
        /// </summary>
        public static void
            ApplyBrightnessToColors(LedColorBuffer colorBuffer) {
            var listOfLeds = colorBuffer.GetBuffer();

            foreach (var compositeInput in Instance.steeringWheel.HIODevice.CompositeInputs)
            foreach (var ledInternal in compositeInput.HIO_LEDs) {
                var simDeviceLed = listOfLeds[ledInternal.IndexInternal];

                if (Instance.mediatorState == LedMediatorState.Idle)
                    simDeviceLed.Color *= LedMediatorMaster.IdleModeBrightness;
                else
                    simDeviceLed.Color *= brightnessButtonLeds;
            }

            foreach (var compositeVisual in Instance.steeringWheel.HIODevice.CompositeVisuals)
            foreach (var ledInternal in compositeVisual.HIO_LEDs) {
                var simDeviceLed = listOfLeds[ledInternal.IndexInternal];

                if (Instance.mediatorState == LedMediatorState.Idle)
                    simDeviceLed.Color *= LedMediatorMaster.IdleModeBrightness;
                else
                    switch (compositeVisual.VisualMapping.VisualType) {
                        case SimDeviceVisualType.LEDRPM:
                            simDeviceLed.Color *= brightnessRpmLeds;
                            break;
                        case SimDeviceVisualType.LEDFlag:
                            simDeviceLed.Color *= brightnessFlagLeds;
                            break;
                    }
            }
        }

        private static void SortGameDataPrioritiesList(List<LedColorPriorityHandler> gameDataPrioritiesList) {
            // Sorts by descending priority; List.Sort is not stable, so equal priorities may
            // change order.
            gameDataPrioritiesList.Sort((x, y) => y.PriorityLevel.CompareTo(x.PriorityLevel));
        }

        /// <summary>
        /// True only with a wheel present, shared-memory data reported present, and shared-memory
        /// colors enabled for a zone this wheel has LEDs for.
        /// </summary>
        public static bool IsSimHubHandlingSteeringWheel() {
            if (Instance.steeringWheel == null)
                return false;

            return (
                    (Instance.useSimHubForFlagLeds && Instance.steeringWheel.HasFlagLightsLeds()) || 
                    (Instance.useSimHubForRevLeds && Instance.steeringWheel.HasShiftLightLeds())
                )
                && SimHubDataHandler.SimHubPresent;
        }
    }
}
