/*
 * Drives the pedal LEDs from two sources: colour, brightness and on/off choices from the UI, and
 * pixel rows read back from the pedal render camera. UI choices go through SetBaseColor into a
 * per-LED base layer (ledLayerBase) and into the on-screen preview images and 3D meshes. Each
 * async render callback runs RenderColorsToDevice: depending on the mediator state it fills the
 * LED buffer from the base layer or from camera pixels, scales it by brightness, swaps the double
 * buffer and asks the pedal's LedService to send. SetUpForNewPedals must run before rendering does
 * anything, because it creates the buffers and the debug texture; OnDeviceChanged calls it when a
 * pedal is added. BaseColor, BrightnessLeds and LedToggle are static and shared by every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Manager;
using Display.Profile;
using MyBox;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;
using Graphics = System.Drawing.Graphics;
using Time = UnityEngine.Time;

namespace Mediators.LedRendering {
    /// <summary>
    /// Static members reach per-scene fields through Instance, so every static method here needs
    /// the singleton to exist.
    /// </summary>
    public class LedMediatorPedals : SingletonMonoBehaviour<LedMediatorPedals> {
        /// <summary>
        /// Both materials are given the same one-row debug texture in SetUpForNewPedals.
        /// </summary>
        [SerializeField] private Material materialrenderVizualization;
        [SerializeField] private Material materialrenderVizualizationClutch;
        /// <summary>
        /// Cut-off for dark pixels: a camera pixel whose r, g and b are all below these values
        /// (about 0.027 each) is forced to black in SetColorsFromRenderTextures.
        /// </summary>
        [SerializeField] private Color clearColor = new(7f / 255f, 7f / 255f, 7f / 255f);

        private Color defaultOrangeColor;
        private Texture2D _texture2D;
        /// <summary>
        /// Holds the newest camera readback passed to RenderColorsToDevice; it is only stored here,
        /// not allocated, and SetColorsFromRenderTextures reads it by LED index.
        /// </summary>
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        private Unity.Collections.NativeArray<Color32> _nativeArray;

        /// <summary>
        /// Recomputed on every render callback by CheckMediatorState; it picks the fill path and
        /// which brightness factor is applied.
        /// </summary>
        [SerializeField] private LedMediatorState mediatorState;
        [SerializeField] private PedalProgrammedLedEffect programmedLedEffect;
        /// <summary>
        /// Reused across frames; the effect methods write only their own channels, so channels they
        /// never set keep the starting value 0.
        /// </summary>
        private Color colorEffectInputFullStrip = Color.black;
        private Color colorEffectInputPerPedalThrottle = Color.black;
        private Color colorEffectInputPerPedalBrake = Color.black;
        private Color colorEffectInputPerPedalClutch = Color.black;

        /// <summary>
        /// Holds the last chosen colour before the toggle and brightness are applied, even while
        /// LEDs are switched off.
        /// </summary>
        public static       Color BaseColor       = new(1f, 123f / 255f, 0f);
        public static       float BrightnessLeds  = 1f;
        public static       bool  LedToggle       = true;


        /// <summary>
        /// Replaced by SetClearColorArray with one default (all-zero) Color per texture pixel, and
        /// used to wipe the debug texture before LED pixels are written.
        /// </summary>
        private Color[] clearTextureColorArr = { Color.black };
        private SimSportsPedal  pedal;
        /// <summary>
        /// Indexed by LED index in both fill paths, so it needs an entry for every LED index those
        /// loops reach; Start fills it with 33 entries.
        /// </summary>
        [SerializeField] private List<Color>          ledLayerBase;
        /// <summary>
        /// One buffer is filled while the other is available through GetBufferForTransmission;
        /// _ledColorBuffer always points at the fill side and is refetched after each swap.
        /// </summary>
        private                  LedColorDoubleBuffer _ledColorDoubleBuffer;
        private                  LedColorBuffer       _ledColorBuffer;

        [SerializeField] private CanvasGroup           _BrightnessSliderCanvasGroup;
        [SerializeField] private CanvasGroup           _ColorPickerCanvasGroup;
        [SerializeField] private LEDColorPickerHSV     _colorPickerHSV;
        [SerializeField] private ToggleButtonHandler   _toggleButtonHandler;
        [SerializeField] private Button                _defaultColorButton;

        [SerializeField] private MeshRenderer[] pedalLEDRenderer;
        [SerializeField] private MeshRenderer[] pedalLEDGlow;

        [SerializeField] private bool logFps;
        /// <summary>
        /// Set by OnProfileChange; when false, SetStartColor replaces the colour with the pedal's
        /// default solid colour.
        /// </summary>
        private bool _hasSavedColor;
        /// <summary>
        /// Counter and window start for the optional FPS log in RenderColorsToDevice; a start time
        /// of 0 means no window has begun yet.
        /// </summary>
        private static int _countThisSec;
        private static float _timeAtSecCountStart;
        /// <summary>
        /// Pedal camera rendering starts disabled and is only enabled by an Added pedal event in
        /// OnDeviceChanged. The registered lambda passes the camera buffer's native array for the
        /// given index into RenderColorsToDevice.
        /// </summary>
        private void Start() {
            GlobalDeviceManager                  .MediatorDeviceChangedEvent += OnDeviceChanged;
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTPedals, false);
            _colorPickerHSV                       .AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV                       .AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
            _toggleButtonHandler                  .AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton                   .onClick.AddListener(OnClickDefaultColorButton);
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            CameraRenderer.AddAsyncRenderAction((cam, index) => RenderColorsToDevice(cam.buffer.GetNativeArray(index)),
                CameraRendererCameraIdentifier.RTTPedals);
            ledLayerBase = new List<Color>();
            for (var i = 0; i < 33; i++) ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
            // Brightness is reset to full at startup; a loaded profile can overwrite it in
            // OnProfileChange.
            BrightnessLeds     = 1f;
            _toggleButtonHandler.SetButtonState(LedToggle, true);
        }

        /// <summary>
        /// Applies the LED profile to the UI, the base colour and, if a pedal is present, the
        /// device. LINQ First throws InvalidOperationException when a dictionary-like list has no
        /// Pedal entry.
        /// </summary>
        private void OnProfileChange() {
            DefaultLEDSerializables defaultLedSerializables =
                ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            Color colorToSet;

            // With no saved profile data the colour falls back to orange, while BrightnessLeds and
            // LedToggle keep their current values.
            if (defaultLedSerializables == null || defaultLedSerializables.IsNull()) {
                _hasSavedColor = false;
                colorToSet     = defaultOrangeColor;
            }
            else {
                _hasSavedColor = true;
                colorToSet = defaultLedSerializables.deviceDefaultColor
                   .First(x => x.Key == SimDeviceType.Pedal).Val;
                BrightnessLeds = defaultLedSerializables.deviceDefaultBrightness
                   .First(x => x.Key == SimDeviceType.Pedal).Val;
                LedToggle = defaultLedSerializables.deviceDefaultLedToggle
                   .First(x => x.Key == SimDeviceType.Pedal).Val;
                _toggleButtonHandler.SetButtonState(LedToggle, true);
            }

            _toggleButtonHandler.SetButtonState(LedToggle, true);
            SetColorPickerCanvasGroupEnabled(LedToggle);
            
            // The brightness slider group receives true when LEDs are on or any pedal assist is
            // active.
            bool assistState = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Pedal);
            SetBrightnessSliderCanvasGroupEnabled(LedToggle || assistState);
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(colorToSet, true, BrightnessLeds);
            SetBaseColor(colorToSet);

            // Without a connected pedal only the UI and preview are updated.
            if (MediatorPedalsMaster.CurrentPedal == null) {
                return;
            }
            
            // Example: colour (1, 0.48, 0) at brightness 0.5 gives (0.5, 0.24, 0); alpha becomes
            // 1.
            Color colorToSend = new Color(colorToSet.r * BrightnessLeds,
                colorToSet.g            * BrightnessLeds,
                colorToSet.b            * BrightnessLeds);
            // The LED-converted colour (or black when toggled off) is compared with the pedal's
            // stored RGB. Only on a mismatch is the unconverted colour sent and the settings
            // saved, so an unchanged profile causes no device write.
            if (ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? ColorUnityColorToLEDConversionUtil.GetLEDColor(colorToSend) : Color.black) !=
                MediatorPedalsMaster.CurrentPedal.RGB) {
                MediatorPedalsMaster.CurrentPedal.LedService.SetRGB(
                    ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? colorToSend : Color.black), true,
                    true);
                MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1f);
            }
        }

        /// <summary>
        /// Relies on pedal already being assigned, as SetUpForNewPedals does just before calling
        /// it; pedal.DefaultSolidColor is read without a null check.
        /// </summary>
        public void SetStartColor() {
            if (_hasSavedColor == false) {
                var colorToSet = ConverterUtil.ConvertSystemColorToUnityColor(pedal.DefaultSolidColor);
                Instance._colorPickerHSV.SetColorAndPickerPositionFromRGB(colorToSet, true, BrightnessLeds);
                SetBaseColor(colorToSet);
            }
        }

        /// <summary>
        /// The order matters. The buffers are sized from pedal.Leds before anything renders. The
        /// pedal is assigned before SetStartColor reads it. The texture is created before
        /// SetClearColorArray reads its size.
        /// </summary>
        public static void SetUpForNewPedals(SimSportsPedal pedal) {
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(pedal.Leds);
            Instance._ledColorBuffer       = Instance._ledColorDoubleBuffer.GetBuffer();
            Instance.pedal                 = pedal;
            Instance.SetStartColor();
            var camera = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals);
            // Destroying the previous texture stops each reconnect from leaving an orphaned
            // Texture2D behind.
            if (Instance._texture2D != null) Destroy(Instance._texture2D);

            // One pixel row as wide as the pedal camera's render texture, used only for the debug
            // view.
            Instance._texture2D = new Texture2D(camera.renderTexture.width, 1, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp };

            Instance.materialrenderVizualization.mainTexture       = Instance._texture2D;
            Instance.materialrenderVizualizationClutch.mainTexture = Instance._texture2D;

            Instance.SetClearColorArray();
        }

        private void SetClearColorArray() {
            Instance.clearTextureColorArr =
                new Color[Instance._texture2D.width * Instance._texture2D.height];
        }

        /// <summary>
        /// Ignores events for other device types. Removal clears pedal, so RenderColorsToDevice and
        /// the fill methods return early until a pedal is added again.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs) {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Pedal) return;
            var isAdded = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTPedals, isAdded);

            if (isAdded)
                SetUpForNewPedals(MediatorPedalsMaster.CurrentPedal);
            else
                pedal = null;
        }

        /// <summary>
        /// Restores the pedal's default solid colour and notifies profiles; it needs a connected
        /// pedal, since pedal is read without a null check.
        /// </summary>
        public void OnClickDefaultColorButton() {
            var colorToSet = ConverterUtil.ConvertSystemColorToUnityColor(pedal.DefaultSolidColor);
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(colorToSet, false, 1f);
            SetBaseColor(colorToSet);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Re-applies the picker's full-brightness colour so that SetBaseColor can swap in black
        /// when the toggle is off.
        /// </summary>
        public void OnLedToggle(bool state) {
            LedToggle = state;
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);

            SetColorPickerCanvasGroupEnabled(state);
            bool assistState = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Pedal);
            SetBrightnessSliderCanvasGroupEnabled(state || assistState);
            
            LedMediatorMaster.ProfilesUpdated();
        }

        private void SetColorPickerCanvasGroupEnabled(bool state) {
            _ColorPickerCanvasGroup.enabled = !state;
        }

        private void SetBrightnessSliderCanvasGroupEnabled(bool state) {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Called repeatedly while dragging; it updates the LEDs and preview live but leaves the
        /// profile alone.
        /// </summary>
        public void SetColorDrag(Color color, float brightness) {
            BrightnessLeds = brightness;
            SetBaseColor(color);
        }

        /// <summary>
        /// Same as SetColorDrag plus ProfilesUpdated, so the profile is notified only when the drag
        /// is released.
        /// </summary>
        public void SetColorDragEnd(Color color, float brightness) {
            BrightnessLeds = brightness;
            SetBaseColor(color);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// BaseColor keeps the chosen colour, while the base layer gets black when LedToggle is
        /// off. The preview is scaled by BrightnessLeds; the base layer is not, because
        /// ApplyBrightnessToColors scales it later during rendering.
        /// </summary>
        public static void SetBaseColor(Color color) {
            BaseColor = color;
            if (!LedToggle) color = Color.black;
            
            for (var i = 0; i < Instance.ledLayerBase.Count; i++)
                Instance.ledLayerBase[i] = color;
            
            SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds));
        }

        private static void SetAllLEDOverlaysColor(Color color) {
            foreach (var ledImage in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Pedal))
                ledImage.color = color;
            
            Set3DModelColor(color);
        }

        /// <summary>
        /// Renderer.material gives each renderer its own material instance, so these colour changes
        /// do not touch the shared asset. Glow meshes keep their current alpha, while LED meshes
        /// take the alpha of the passed colour.
        /// </summary>
        private static void Set3DModelColor(Color color) {
            foreach (var meshRenderer in Instance.pedalLEDRenderer) {
                meshRenderer.material.color = color;
                meshRenderer.material.SetColor("_EmissionColor", color);
            }
            
            foreach (var meshRenderer in Instance.pedalLEDGlow) {
                meshRenderer.material.color = new Color(color.r, color.g, color.b, meshRenderer.material.color.a);
                meshRenderer.material.SetColor("_EmissionColor", color);
            }
        }

        public static LedColorBuffer GetBufferForTransmission() {
            return Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }
        
        /// <summary>
        /// Runs once per pedal camera readback: it counts frames, stores the pixels, checks the
        /// guards, chooses a fill path, applies brightness, swaps buffers, sends the colours and
        /// optionally updates the debug texture.
        /// </summary>
        private static void RenderColorsToDevice(Unity.Collections.NativeArray<Color32> colors) {
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication)) return;
            if (_timeAtSecCountStart == 0f) _timeAtSecCountStart = Time.time;
            _countThisSec++;
            // Once a second or more has passed, the count is logged (when logFps is set) and the
            // window restarts.
            if (Time.time - _timeAtSecCountStart >= 1f) {
                if (Instance.logFps) ErrorInformer.AddMessage($"Pedal LED FPS: {_countThisSec}");
                _timeAtSecCountStart = Time.time;
                _countThisSec        = 0;
            }

            // The array is stored before the play-mode and pedal guards, so the latest readback is
            // kept even when the rest is skipped.
            Instance._nativeArray = colors;
            if (!Application.isPlaying) return;
            var pedal = Instance.pedal;
            if (pedal == null) return;
            if (pedal.ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutNone) return;
            
            CheckMediatorState();

            // Game uses camera pixels with the base layer as a fallback. Idle uses camera pixels
            // without that fallback. Menu, IdleNoEffects and Quitting use only the base layer.
            // While the state stays Quitting, each callback starts the quit coroutine again.
            switch (Instance.mediatorState) {
                case LedMediatorState.Game:
                    SetColorsFromRenderTextures(true);
                    break;
                case LedMediatorState.Menu:
                    SetColorsFromBaseLayer();
                    break;
                case LedMediatorState.Idle:
                    SetColorsFromRenderTextures(false);
                    break;
                case LedMediatorState.IdleNoEffects:
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    if (Instance.mediatorState == LedMediatorState.Quitting) CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance.CO_waitForColorOnQuit());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Brightness is applied after filling and before the swap, so the buffer handed over
            // holds scaled colours.
            ApplyBrightnessToColors();

            // After the swap _ledColorBuffer is refetched, so the next fill writes to the buffer
            // GetBuffer now returns.
            Instance._ledColorDoubleBuffer.SwapBuffer();
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            pedal.LedService.SetAllLedsWithAction(true);
            // The debug texture is only updated when graphics updates are needed and debugging is
            // on.
            if(GraphicsOptimization.graphicsUpdateNotNeeded) return;
            if (!DebugManager.IsDebugging) return;
            // Pixels are wiped first and then one pixel per LED is written along row 0. They come
            // from the buffer returned after the swap.
            Instance._texture2D.SetPixels(Instance.clearTextureColorArr);
            var ledList = Instance._ledColorBuffer.GetBuffer();
            for (var i = 0; i < ledList.Count; i++) Instance._texture2D.SetPixel(i, 0, ledList[i].Color);
            
            Instance._texture2D.Apply();
        }

        /// <summary>
        /// Forces Menu when the current pedal uses a HiCan connection, the pedal UI is active and
        /// the window has focus; otherwise it copies the master state. With no pedal the
        /// null-conditional comparison is false.
        /// </summary>
        private static void CheckMediatorState() {
            if (MediatorPedalsMaster.CurrentPedal?.UsbConnectionType == SimDeviceUsbConnectionType.HiCan &&
                MediatorPedalsMaster.PedalUiActive && GraphicsOptimization.currentFocus) {
                Instance.mediatorState = LedMediatorState.Menu;
                return;
            }
            Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
        }
        
        /// <summary>
        /// Copies base colours at priority 0, the lowest value used here, so any later layer that
        /// checks priority can overwrite them.
        /// </summary>
        private static void SetColorsFromBaseLayer() {
            var ledList = Instance._ledColorBuffer.GetBuffer();
            for (var index = 0; index < ledList.Count; index++) {
                var simDeviceLed = ledList[index];
                simDeviceLed.Color         = Instance.ledLayerBase[index];
                simDeviceLed.ColorPriority = 0;
            }
        }

        /// <summary>
        /// Maps camera pixel i to LED i. Without a clutch, the first LedStripLenghtClutch LEDs are
        /// skipped: for example, 33 LEDs and a clutch strip of 11 give indices 11 to 32. With a
        /// clutch, all LEDs are covered from 0.
        /// </summary>
        private static void SetColorsFromRenderTextures(bool useBaseLayerColor) {
            if (Instance.pedal == null) return;
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting) return;
            var pedal     = Instance.pedal;
            var lenght    = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            var startLeds = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;

            var ledList = Instance._ledColorBuffer.GetBuffer();
            for (var index = startLeds; index < lenght + startLeds; index++) {
                var color = Color.black;
                if (useBaseLayerColor) color = Instance.ledLayerBase[index];
                var colorFromBuffer = (Color) Instance._nativeArray[index];
                // A fully transparent pixel takes the base colour, but only when the base colour
                // is neither black nor clear. With useBaseLayerColor false, color stays black, so
                // transparent pixels stay clear.
                if (colorFromBuffer == Color.clear &&
                    color           != Color.black &&
                    color           != Color.clear)
                    colorFromBuffer = color;

                if (colorFromBuffer.r < Instance.clearColor.r &&
                    colorFromBuffer.g < Instance.clearColor.g &&
                    colorFromBuffer.b < Instance.clearColor.b)
                    colorFromBuffer = Color.black;
                ledList[index].Color         = colorFromBuffer;
                // Priority 150 sits above the base layer (0) and below the programmed effects
                // (200).
                ledList[index].ColorPriority = 150;
            }
        }
        
        /// <summary>
        /// Dispatches on programmedLedEffect; None leaves the buffer untouched and any other value
        /// throws.
        /// </summary>
        private static void SetColorsFromProgrammedEffect() {
            switch (Instance.programmedLedEffect) {
                case PedalProgrammedLedEffect.InputFullStrip:
                    Instance.SetColorsFromProgrammedEffectInputFullStrip();
                    return;
                case PedalProgrammedLedEffect.InputPerPedal:
                    Instance.SetColorsFromProgrammedEffectInputPerPedal();
                    return;
                case PedalProgrammedLedEffect.None:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Paints the whole active range with a single colour built from the inputs: red from
        /// brake, green from throttle, blue from clutch. For example, throttle 1 and brake 0.5 give
        /// (0.5, 1, 0).
        /// </summary>
        private void SetColorsFromProgrammedEffectInputFullStrip() {
            var throttle = DeviceInputService.GetDeviceInput(DeviceInputType.PedalThrottle, -1, SelectorIndicatorIdentifierInput.BUTTON);
            var brake = DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake, -1, SelectorIndicatorIdentifierInput.BUTTON);
            var clutch = DeviceInputService.GetDeviceInput(DeviceInputType.PedalClutch, -1, SelectorIndicatorIdentifierInput.BUTTON);
            // When all three inputs read 0, the LEDs keep their existing colours instead of being
            // set to black.
            if (throttle == 0f && brake == 0f && clutch == 0f)
                return;
            var lenght    = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            var startLeds = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;

            var ledList = _ledColorBuffer.GetBuffer();
            colorEffectInputFullStrip.r = brake;
            colorEffectInputFullStrip.g = throttle;
            colorEffectInputFullStrip.b = clutch;
            for (var index = startLeds; index < lenght + startLeds; index++)
            {
                // Only LEDs at priority 200 or lower are overwritten, which covers both the base
                // and camera layers.
                if (ledList[index].ColorPriority <= 200)
                {
                    ledList[index].Color = colorEffectInputFullStrip;
                    ledList[index].ColorPriority = 200;
                }
            }
        }
        /// <summary>
        /// Same range and priority rules as the full-strip effect, but each LED gets a
        /// single-channel colour chosen by its index.
        /// </summary>
        private void SetColorsFromProgrammedEffectInputPerPedal() {
            var throttle = DeviceInputService.GetDeviceInput(DeviceInputType.PedalThrottle, -1, SelectorIndicatorIdentifierInput.BUTTON);
            var brake = DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake, -1, SelectorIndicatorIdentifierInput.BUTTON);
            var clutch = DeviceInputService.GetDeviceInput(DeviceInputType.PedalClutch, -1, SelectorIndicatorIdentifierInput.BUTTON);
            if (throttle == 0f && brake == 0f && clutch == 0f)
                return;
            var lenght    = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            var startLeds = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;
            var ledList = _ledColorBuffer.GetBuffer();
            colorEffectInputPerPedalThrottle.g = throttle;
            colorEffectInputPerPedalBrake.r = brake;
            colorEffectInputPerPedalClutch.b = clutch;
            
            for (var index = startLeds; index < lenght + startLeds; index++)
            {
                if (ledList[index].ColorPriority <= 200)
                {
                    // Indices 0 to 10 take the clutch colour (blue), 11 to 21 the brake colour
                    // (red), and every higher index the throttle colour (green).
                    ledList[index].Color = index switch
                    {
                        <= 10 => colorEffectInputPerPedalClutch,
                        <= 21 => colorEffectInputPerPedalBrake,
                        _     => colorEffectInputPerPedalThrottle
                    };
                    ledList[index].ColorPriority = 200;
                }
            }
        }

        /// <summary>
        /// Idle uses the master's IdleModeBrightness, and every other state uses BrightnessLeds.
        /// Unity's Color times float scales alpha as well as r, g and b.
        /// </summary>
        private static void ApplyBrightnessToColors() {
            foreach (var simDeviceLed in Instance._ledColorBuffer.GetBuffer()) {
                if (Instance.mediatorState == LedMediatorState.Idle)
                    simDeviceLed.Color *= LedMediatorMaster.IdleModeBrightness;
                else
                    simDeviceLed.Color *= BrightnessLeds;
            }
        }
    }
}
