/*
 * Drives the RGB LEDs of a connected gear shifter and the matching on-screen LED previews from the
 * profile, the color picker, the LED toggle and a camera render pass. Start subscribes to device,
 * picker, toggle, profile and render events. Each render of the shifter camera calls
 * RenderColorsToDevice, which fills the current LED buffer from the base layer, the render texture
 * slice or the OSP blink effect, scales it by brightness and swaps the double buffer before asking
 * the device to send. The static BaseColor, BrightnessLeds and LedToggle are shared by the UI
 * handlers and the render path, and SetUpForNewShifter must run before rendering because it
 * creates the buffers and stores the shifter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.SimSportsDevices.Manager;
using Assets.Race_Hub_Scripts.Services.SimData;
using Display.Profile;
using Mediators.Pedals;
using Mediators.Shifter;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Unity.Collections;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Mediators.LedRendering
{
    public class LedMediatorShifter : SingletonMonoBehaviour<LedMediatorShifter>
    {
        /// <summary>
        /// Per-channel threshold: a rendered pixel below this value in all three channels is
        /// written as black in SetColorsFromRenderTextures.
        /// </summary>
        [SerializeField] private Color clearColor = new Color(0.02745098f, 0.02745098f, 0.02745098f);
        [SerializeField] private Material materialrenderVizualization;
        [SerializeField] private Material materialrenderVizualizationClutch;

        private Color defaultOrangeColor;
        private Color colorEffectInputFullStrip = Color.black;
        private Color colorEffectInputPerPedalThrottle = Color.black;
        private Color colorEffectInputPerPedalBrake = Color.black;
        private Color colorEffectInputPerPedalClutch = Color.black;

        /// <summary>
        /// The texture must be assigned before SetClearColorArray runs, since that method reads its
        /// width and height.
        /// </summary>
        private Texture2D _texture2D;
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        private NativeArray<Color32> _nativeArray;

        private Color[] clearTextureColorArr = {Color.black};
        [SerializeField] private LedMediatorState mediatorState;
        [SerializeField] private PedalProgrammedLedEffect programmedLedEffect;

        private SimSportsShifter shifter;

        /// <summary>
        /// Unscaled per-LED base color, or black while LEDs are toggled off; brightness is applied
        /// later in ApplyBrightnessToColors.
        /// </summary>
        [SerializeField] private List<Color> ledLayerBase;
        
        /// <summary>
        /// Created per shifter in SetUpForNewShifter; _ledColorBuffer is the side being written and
        /// is replaced after every swap.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;
        private LedColorBuffer _ledColorBuffer;
        
        public static Color BaseColor = new Color(1f, 0.48235294f, 0f);
        public static float BrightnessLeds = 1f;
        public static bool LedToggle = true;
        
        [SerializeField] private CanvasGroup _BrightnessSliderCanvasGroup;
        [SerializeField] private CanvasGroup _ColorPickerCanvasGroup;
        
        [SerializeField] private LEDColorPickerHSV _colorPickerHSV;
        [SerializeField] private ToggleButtonHandler _toggleButtonHandler;
        [SerializeField] private Button _defaultColorButton;

        [SerializeField] private MeshRenderer[] pedalLEDRenderer;
        [SerializeField] private MeshRenderer[] pedalLEDGlow;

        [SerializeField] private float tweenRunTime = 1f;
        /// <summary>
        /// Normalized phase in [0, 1) fed to the OSP blink color each frame; recomputed in Update.
        /// </summary>
        [SerializeField] private float tweenTimeCurrent = 10f;

        [SerializeField] private bool logFps = false;
        [SerializeField] private float timeSinceLastReset;
        private bool _hasSavedColor;
        private static int _countThisSec = 0;
        private static float _timeAtSecCountStart = 0;

        private bool showShifterOSP;
        private bool demoOsp;
        
        private Color shifterOSPColor;

        private Coroutine OspDemoTimerAction = null;
        
        private void Start()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
            
            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);

            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);


            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

            // The shifter camera delivers its pixels asynchronously, so the device is updated from
            // this callback rather than from Update.
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
                {
                    RenderColorsToDevice(cam.buffer.GetNativeArray(index));
                },
                CameraRendererCameraIdentifier.RTTShifter);

            
            ledLayerBase = new List<Color>();
            // Sized to 33 entries; SetColorsFromBaseLayer indexes this list by buffer position, so
            // a shifter buffer must not hold more entries than this.
            for (var i = 0; i < 33; i++)
            {
                ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }
            
            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
            BrightnessLeds = 1;

            _toggleButtonHandler.SetButtonState(LedToggle, true);
        }

        private void Update()
        {
            // Keeps the elapsed time wrapped inside one tween period; with tweenRunTime 1 and an
            // accumulated 1.25 seconds the remainder is 0.25, giving tweenTimeCurrent 0.25.
            timeSinceLastReset += Time.deltaTime;
            if (timeSinceLastReset > tweenRunTime)
            {
                timeSinceLastReset %= tweenRunTime;
            }

            tweenTimeCurrent = timeSinceLastReset / tweenRunTime;
        }

        private void OnProfileChange()
        {
            DefaultLEDSerializables currentProfileLEDSerializables =
                ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            
            Color initialColor;
            
            // A profile without a GearShifter color entry falls back to the default orange and
            // marks that no saved color exists, which later lets SetStartColor use the device's
            // own default.
            if (currentProfileLEDSerializables == null ||
                currentProfileLEDSerializables.IsNull() ||
                !currentProfileLEDSerializables.deviceDefaultColor.Exists(
                    x => x.Key == SimDeviceType.GearShifter))
            {
                _hasSavedColor = false;
                initialColor = defaultOrangeColor;
            }
            else
            {
                _hasSavedColor = true;
                initialColor = currentProfileLEDSerializables.deviceDefaultColor
                    .First(x => x.Key == SimDeviceType.GearShifter).Val;

                // First throws if the brightness or toggle list lacks a GearShifter entry, so a
                // profile that saves the color must also save these two values.
                BrightnessLeds = currentProfileLEDSerializables.deviceDefaultBrightness
                    .First(x => x.Key == SimDeviceType.GearShifter).Val;

                LedToggle = currentProfileLEDSerializables.deviceDefaultLedToggle
                    .First(x => x.Key == SimDeviceType.GearShifter).Val;

                _toggleButtonHandler.SetButtonState(LedToggle, true);
            }

            _toggleButtonHandler.SetButtonState(LedToggle, true);

            SetColorPickerCanvasGroupEnabled(LedToggle);

            bool willAnyAssistsBeOn = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.GearShifter);
            // The brightness slider stays usable when either the LEDs are on or any assist would
            // light them.
            bool wouldAnyAssistsEnableBrightness = LedToggle || willAnyAssistsBeOn;
            SetBrightnessSliderCanvasGroupEnabled(wouldAnyAssistsEnableBrightness);

            _colorPickerHSV.SetColorAndPickerPositionFromRGB(initialColor, true, BrightnessLeds);

            SetBaseColor(initialColor);


            if (MediatorShifterMaster.CurrentShifter == null)
                return;
            
            // Brightness is baked into the color sent to the device; with color (1, 0.5, 0) and
            // brightness 0.5 the result is (0.5, 0.25, 0) at full alpha.
            Color fullBrightnessBaseColor = new Color(initialColor.r * BrightnessLeds,
                initialColor.g * BrightnessLeds,
                initialColor.b * BrightnessLeds);

            Color goalColor = LedToggle
                ? ColorUnityColorToLEDConversionUtil.GetLEDColor(fullBrightnessBaseColor)
                : Color.black;

            //Don't update if current is same as goal
            if (ConverterUtil.ConvertUnityColorToSystemColor(goalColor) !=
                MediatorShifterMaster.CurrentShifter.RGB)
            {
                MediatorShifterMaster.CurrentShifter.LedService.SetRGB(
                    ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? fullBrightnessBaseColor : Color.black), true, true);
                MediatorShifterMaster.SaveSettingsToCurrentShifter();
            }
        }

        public void SetStartColor()
        {
            // Without a saved profile color the device's own default color is used; otherwise the
            // profile is re-applied in full.
            if (!_hasSavedColor)
            {
                var initialColor = ConverterUtil.ConvertSystemColorToUnityColor(shifter.DefaultSolidColor);
                
                Instance._colorPickerHSV.SetColorAndPickerPositionFromRGB(initialColor, true, BrightnessLeds);
                SetBaseColor(initialColor);
            }
            else
            {
                OnProfileChange();
            }
        }

        public static void SetUpForNewShifter(SimSportsShifter shifter)
        {
            // The buffers are built from the shifter's LED list, and the shifter is stored before
            // SetStartColor because that reads its default color.
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(shifter.Leds);
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            Instance.shifter = shifter;
            Instance.SetStartColor();
        }

        private void SetClearColorArray()
        {
            Instance.clearTextureColorArr = new Color[_texture2D.width * _texture2D.height];
        }

        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.GearShifter)
                return;
            // As for the pedals, the shifter camera only renders while a shifter is connected.
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTShifter, deviceChangedEventArgs.eventType == DeviceChangedEventType.Added);

            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added)
            {
                SetUpForNewShifter(MediatorShifterMaster.CurrentShifter);
            }
            else
            {
                // Clearing the shifter makes RenderColorsToDevice return early until a new one is
                // added.
                shifter = null;
            }
        }

        public void OnClickDefaultColorButton()
        {
            // Uses the device's default color when a shifter is connected, else the built-in
            // orange; BrightnessLeds itself is left unchanged.
            Color c = shifter != null ? ConverterUtil.ConvertSystemColorToUnityColor(shifter.DefaultSolidColor) : defaultOrangeColor;

            _colorPickerHSV.SetColorAndPickerPositionFromRGB(c,
                false,
                1f);


            SetBaseColor(c);

            LedMediatorMaster.ProfilesUpdated();
        }

        public void OnLedToggle(bool state)
        {
            LedToggle = state;
            // Re-applies the picker's full-brightness color so the base layer and device switch
            // between that color and black.
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetColorPickerCanvasGroupEnabled(state);
            LedMediatorMaster.ProfilesUpdated();
        }

        private void SetColorPickerCanvasGroupEnabled(bool state)
        {
            // When state is true the CanvasGroup component is disabled, so its alpha and
            // interactivity settings stop applying.
            _ColorPickerCanvasGroup.enabled = !state;
        }
        
        private void SetBrightnessSliderCanvasGroupEnabled(bool state)
        {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Called while dragging: updates the colors live but does not notify the profile system;
        /// SetColorDragEnd does that once the drag ends.
        /// </summary>
        public void SetColorDrag(Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
        }

        public void SetColorDragEnd(Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
            LedMediatorMaster.ProfilesUpdated();
        }

        public static void SetBaseColor(Color color)
        {
            // BaseColor keeps the chosen color even when LEDs are off, so toggling back on
            // restores it.
            BaseColor = color;

            if (!LedToggle)
            {
                color = Color.black;
            }

            for (int i = 0; i < Instance.ledLayerBase.Count; i++)
            {
                Instance.ledLayerBase[i] = color;
            }

            Color BrightnessColor = new Color(color.r * BrightnessLeds, color.g * BrightnessLeds,
                color.b * BrightnessLeds);
            // The on-screen LED images show the brightness-scaled color, while the base layer
            // keeps the unscaled one.
            SetAllLEDOverlaysColor(BrightnessColor);

            if (MediatorShifterMaster.CurrentShifter == null)
                return;


            // The device gets a direct solid RGB write as well as the per-LED buffer path used
            // during rendering.
            MediatorShifterMaster.CurrentShifter.LedService.SetRGB(
                ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? BrightnessColor : Color.black), true, true);
        }

        private static void SetAllLEDOverlaysColor(Color color)
        {
            foreach (Image ledImage in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.GearShifter))
            {
                ledImage.color = color;
            }
        }

        private static void Set3DModelColor(Color color)
        {
            //Board
            foreach (MeshRenderer renderer in Instance.pedalLEDRenderer)
            {
                renderer.material.color = color;
                renderer.material.SetColor("_EmissionColor", color);
            }

            //Led Glow
            foreach (MeshRenderer renderer in Instance.pedalLEDGlow)
            {
                renderer.material.color = new Color(color.r, color.g, color.b, renderer.material.color.a);
                renderer.material.SetColor("_EmissionColor", color);
            }
        }

        public static LedColorBuffer GetBufferForTransmission()
        {
            return Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }
        
        private static void RenderColorsToDevice(NativeArray<Color32> colors)
        {
            // The settings flag stops all shifter LED updates from rendering, including storing
            // the camera slice.
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
                return;

            //Colors shifted 2/3 of the way.
            colors = colors.GetSubArray((colors.Length / 3) * 2, colors.Length/3);
            Instance._nativeArray = colors;
            
            // The slice is stored before this check so edit-mode renders still keep it current.
            if (!Application.isPlaying)
                return;

            SimSportsShifter curShifter = Instance.shifter;
            if (curShifter == null)
            {
                return;
            }

            CheckMediatorState();

            // Game and IdleNoEffects layer the OSP effect over the base layer, Menu uses only the
            // base layer, and Idle uses the camera pixels; Quitting also starts the master's quit
            // coroutine on every render while in that state.
            switch (Instance.mediatorState)
            {
                case LedMediatorState.Game:
                    SetColorsFromBaseLayer();
                    SetColorsFromProgrammedEffect();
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
                    if (Instance.mediatorState == LedMediatorState.Quitting)
                    {
                        CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance
                            .CO_waitForColorOnQuit());
                    }

                    SetColorsFromProgrammedEffect();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Brightness must be applied after all layers are written and before the swap,
            // otherwise the transmitted buffer would hold unscaled colors.
            ApplyBrightnessToColors();

            // After the swap the freshly written buffer becomes the one handed out for
            // transmission, and writing continues into the other.
            Instance._ledColorDoubleBuffer.SwapBuffer();
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            curShifter.LedService.SetAllLedsWithAction(true);
        }

        private static void CheckMediatorState()
        {
            // A HiCan-connected shifter is forced into Menu while
            // GraphicsOptimization.currentFocus is true, regardless of the master state.
            if (MediatorShifterMaster.CurrentShifter?.UsbConnectionType == SimDeviceUsbConnectionType.HiCan &&
                GraphicsOptimization.currentFocus)
            {
                Instance.mediatorState = LedMediatorState.Menu;
            }
            else
            {
                Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
            }
        }


        private static void SetColorsFromBaseLayer()
        {
            var buffer = Instance._ledColorBuffer.GetBuffer();
            for (var i = 0; i < buffer.Count; i++)
            {
                // The element is assigned through a reference, so the change lands in the buffer;
                // priority 0 places the base layer below the render texture (150) and OSP (200)
                // levels.
                var ledInfo = buffer[i];
                ledInfo.Color = Instance.ledLayerBase[i];
                ledInfo.ColorPriority = 0;
            }
        }

        private static void SetColorsFromRenderTextures(bool useBaseLayerColor)
        {
            if (Instance.shifter == null)
            {
                return;
            }

            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
            {
                return;
            }

            var count = Instance.shifter.Leds.Count;
            var startingIndex = 0;
            var buffer = Instance._ledColorBuffer.GetBuffer();
            for (var i = startingIndex; i < count + startingIndex; i++)
            {
                var baseVisColor = Color.black;
                if (useBaseLayerColor)
                {
                    baseVisColor = Instance.ledLayerBase[i];
                }

                // The Color32 pixel converts implicitly to a Color with channels divided by 255.
                Color visColor = Instance._nativeArray[i];

                // A fully transparent pixel takes the base layer color when one is used; the Idle
                // path passes false, so there the base color stays black and this substitution
                // does not happen.
                if (visColor == Color.clear && baseVisColor != Color.black &&
                    baseVisColor != Color.clear)
                {
                    visColor = baseVisColor;
                }

                //All leds off - set to black
                if (visColor.r < Instance.clearColor.r &&
                    visColor.g < Instance.clearColor.g &&
                    visColor.b < Instance.clearColor.b)
                {
                    visColor = Color.black;
                }

                buffer[i].Color = visColor;
                buffer[i].ColorPriority = 150;
            }
        }
        
        private static void ApplyBrightnessToColors()
        {
            var buffer = Instance._ledColorBuffer.GetBuffer();
            foreach (SimDeviceLed ledInfo in buffer)
            {
                // Idle mode uses the master's idle brightness instead of the user brightness
                // slider.
                if (Instance.mediatorState == LedMediatorState.Idle)
                {
                    ledInfo.Color *= LedMediatorMaster.IdleModeBrightness;
                }
                else
                {
                    ledInfo.Color *= BrightnessLeds;
                }
            }
        }
        private static void SetColorsFromProgrammedEffect()
        {
            // The effect runs when the game's OSP flag and the shifter OSP setting are both on, or
            // while the three-second demo is active; otherwise the base layer is written again.
            if ((!GlobalSimData.GetValue_LedDictionary(LED_EventNew.OSP) || !Instance.showShifterOSP) && !Instance.demoOsp)
            {
                SetColorsFromBaseLayer();
                return;
            }
            
            switch (Instance.programmedLedEffect)
            {
                // None leaves whatever the base layer already wrote.
                case PedalProgrammedLedEffect.None:
                    break;
                case PedalProgrammedLedEffect.InputFullStrip:
                    Instance.SetColorsFromProgrammedEffectInputFullStrip();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private void SetColorsFromProgrammedEffectInputFullStrip()
        {
            int count = shifter.Leds.Count;

            // The tween is rebuilt on every render; OnAfterDeserialize is called before setting
            // timeScale and normalizeTweenTime, and then timeScale 6 speeds the blink relative to
            // the tweenTimeCurrent phase from Update.
            PrioritizedTweenDataHandler rpmTween = new PrioritizedTweenDataHandler()
            {
                dataPriorityType = DataPriorityType.GameData,
                DataType = GameDataWrapper.GameDataType.Float,
                identifierGameData = GameDataWrapper.GameDataIdentifier.RpmNormalized,
                activeValue = 1f,
                priorityLevel = 200,
                tweenType = TweenType.BLINK,
            };
            rpmTween.OnAfterDeserialize();
            rpmTween.tween.timeScale = 6f;
            rpmTween.tween.normalizeTweenTime = true;

            LedColorPriorityHandler rpmColor = new LedColorPriorityHandler()
            {
                color = shifterOSPColor,
                overrideColorStyle = true
            };
            rpmColor.SetTweenDataHandler(rpmTween);

            // Every shifter LED receives the same blinking OSP color at the handler's priority
            // level.
            for (int i = 0; i < count; i++)
            {
                _ledColorBuffer.SetColorInfo(i, rpmColor.GetColor(tweenTimeCurrent), rpmColor.PriorityLevel);
            }
        }

        public static void SetShifterOSPState(bool state, Color color)
        {
            Instance.showShifterOSP = state;
            Instance.shifterOSPColor = color;
            if (state)
            {
                // Turning the OSP state on also starts a three-second demo so the effect shows
                // even without a live OSP signal from the game.
                Instance.OspDemoTimerAction = CoroutineHandler.StartCoroutineExternal(Instance.CO_OSPDemoTimer());
            }
        }
        
        private IEnumerator CO_OSPDemoTimer()
        {
            // demoOsp is true only for the three seconds this coroutine waits, then
            // SetColorsFromProgrammedEffect falls back to the game flag.
            demoOsp = true;
            yield return new WaitForSeconds(3f);
            demoOsp = false;
        }
    }
}
