/*
 * Drives a wheelbase's LED strips from three render-texture cameras (left, top, right) or from one
 * base color, and keeps the LED color UI in step. Camera readback callbacks store each side's
 * pixels and call RenderColorsToDevice, which, by the master mediator state, copies texels through
 * precomputed index maps or fills the buffer from the base layer. Once all three sides have
 * arrived, brightness is applied, the double buffer swapped and the colors sent.
 * SetUpForNewWheelbase must run first, since it builds the buffers and index maps the callbacks
 * read; profile loads and picker events reach SetBaseColor, whose static color, brightness and
 * toggle all paths share.
 */
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;
using QuavaVex.Services.SteeringWheel;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Reached through the static Instance, so static and instance members work on one object's
    /// state.
    /// </summary>
    public class LedMediatorWheelbase : SingletonMonoBehaviour<LedMediatorWheelbase>
    {
        /// <summary>
        /// Materials of the debug visualization; RenderColorsToDevice points all three at the
        /// combined debug texture.
        /// </summary>
        [SerializeField] 
        private Material materialrenderVizualizationLeft;
        [SerializeField]
        private Material materialrenderVizualizationTop;
        [SerializeField]
        private Material materialrenderVizualizationRight;

        /// <summary>
        /// Set in Start from the data holder's orange; used as the fallback when a profile holds no
        /// saved color, and by the default-color button.
        /// </summary>
        private Color defaultOrangeColor;
        
        /// <summary>
        /// A texel counts as black only when all three of its channels are below this color's
        /// channels, so at 7/255 any texel whose r, g and b are each 6/255 or less is forced to
        /// black.
        /// </summary>
        [SerializeField]
        private Color clearColor = new Color(7f/255 , 7f/255 , 7f/255); // Sometimes there are artifacts that closely resemble black. Check for these.
        /// <summary>
        /// Replaced in Start by an array sized to the debug texture, 26 × 6 = 156 entries, all
        /// transparent black; used to wipe the debug texture before each redraw.
        /// </summary>
        private Color[] clearTextureColorArr = {Color.black};

        /// <summary>
        /// Last color passed to SetBaseColor, kept even while LEDs are toggled off; Start
        /// overwrites this initial value with the default orange.
        /// </summary>
        public static Color BaseColor = new Color(255f/255 , 123f/255 , 0f/255); // Orange color

        /// <summary>
        /// Scales the UI overlays and, outside Idle, every LED color just before sending; set from
        /// profiles and the picker.
        /// </summary>
        public static float BrightnessLeds = 1f;
        /// <summary>
        /// When false, SetBaseColor writes black into the base layer and overlays, while BaseColor
        /// keeps the chosen color.
        /// </summary>
        public static bool LedToggle = true;

        /// <summary>
        /// Passed to SendAllLedsWithAction as its 16-bit color flag.
        /// </summary>
        [SerializeField]
        private bool use16BitColors;
        
        /// <summary>
        /// Latest readback of each camera; replaced in every callback and read through the matching
        /// index map.
        /// </summary>
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        private Unity.Collections.NativeArray<Color32> _nativeArrayTop;
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        private Unity.Collections.NativeArray<Color32> _nativeArrayLeft;
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        private Unity.Collections.NativeArray<Color32> _nativeArrayRight;
        /// <summary>
        /// Set as each side's readback arrives; all three true completes a round, after which they
        /// are reset together.
        /// </summary>
        private bool _nativeArrayLeftReceived = false;
        private bool _nativeArrayTopReceived = false;
        private bool _nativeArrayRightReceived = false;

        /// <summary>
        /// Per side, entry i × LedStripLength + j gives the texel index for LED j of the i-th strip
        /// on that side; built in SetUpForNewWheelbase.
        /// </summary>
        private int[] indexMapTop;
        private int[] indexMapLeft;
        private int[] indexMapRight;

        /// <summary>
        /// 26 × 6 point-filtered texture used only by the debug visualization; x is an LED's index
        /// in its strip, y its strip index.
        /// </summary>
        private Texture2D _texture2DCombined;
        
        /// <summary>
        /// Null until a wheelbase is added and again after it is removed; the render path and
        /// Update return early while it is null.
        /// </summary>
        private SimSportsWheelbase wheelbase;

        /// <summary>
        /// Copied from LedMediatorMaster.MediatorStateCurrent on every render pass.
        /// </summary>
        [SerializeField]
        private LedMediatorState mediatorState;
        
        /// <summary>
        /// One base-layer color per LED; Start fills 156 entries and SetBaseColor overwrites them
        /// all.
        /// </summary>
        [SerializeField]
        private List<Color> ledLayerBase;
        
        /// <summary>
        /// _ledColorBuffer is the write-side buffer of _ledColorDoubleBuffer and must be re-fetched
        /// after each swap.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;
        private LedColorBuffer _ledColorBuffer;
        
        [SerializeField]
        private CanvasGroup _BrightnessSliderCanvasGroup;
        [SerializeField]
        private CanvasGroup _ColorPickerCanvasGroup;
        [SerializeField]
        private LEDColorPickerHSV _colorPickerHSV;
        [SerializeField]
        private ToggleButtonHandler _toggleButtonHandler;
        [SerializeField]
        private Button _defaultColorButton;

        private bool _hasSavedColor = false;

        /// <summary>
        /// Per device class, a list indexed by strip index telling whether that strip samples the
        /// top row of its camera's texture.
        /// </summary>
        [SerializeField] 
        private List<SerializableKeyValuePair<SimDeviceClass, List<bool>>> ledStripUsesTopOfTexture =
            new List<SerializableKeyValuePair<SimDeviceClass, List<bool>>>(6);
        
        /// <summary>
        /// Mirrored into the wheelbase communication service by Update.
        /// </summary>
        [SerializeField] 
        private bool logFps = false;

        /// <summary>
        /// Keeps the three wheelbase cameras from rendering until SetUpForNewWheelbase enables
        /// them, then registers the readback callbacks and UI handlers once for the component's
        /// lifetime.
        /// </summary>
        private void Start()
        {
            QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.MediatorDeviceChangedEvent +=
                OnDeviceChanged;

            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseLeft,
                false);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseRight,
                false);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseTop,
                false);
            
            _texture2DCombined = new Texture2D(26, 6, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Point
            };
            
            Instance.clearTextureColorArr = new Color[_texture2DCombined.width  * _texture2DCombined.height];

            ledLayerBase = new List<Color>();

            // 156 = 26 × 6, the same count as the debug texture.
            for (int i = 0; i < 156; i++)
            {
                ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }
            
            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
            
            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);

            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

            // Each camera's async readback hands its frame to the matching setter, which stores it
            // and tries to complete a send round.
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetTexture2DTop(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheelbaseTop);
            
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetTexture2DLeft(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheelbaseLeft);
            
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetTexture2DRight(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheelbaseRight);

            // Resets the shared color and brightness to defaults before any profile is loaded; the
            // toggle button shows the current static LedToggle.
            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
            BaseColor = defaultOrangeColor;
            BrightnessLeds = 1f;
            _toggleButtonHandler.SetButtonState(LedToggle, true);
        }
        
        /// <summary>
        /// Copies the logFps inspector flag to the communication service only when the two differ,
        /// so it can be flipped at runtime.
        /// </summary>
        private void Update()
        {
            if (wheelbase == null)
            {
                return;
            }

            if (wheelbase.CommunicationService == null)
            {
                return;
            }

            if (wheelbase.CommunicationService.logFps.Equals(logFps))
            {
                return;
            }
            
            wheelbase.CommunicationService.logFps = logFps;
        }

    

        /// <summary>
        /// Only wheelbase events matter. An addition sets up whatever wheelbase the data mediator
        /// reports as current; any other event type drops the wheelbase and stops the three
        /// cameras, which also makes RenderColorsToDevice return early.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType !=
                SimDeviceType.Wheelbase)
            {
                return;
            }


            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added)
            {
                SetUpForNewWheelbase(WheelbaseDataMediator.GetCurrentSimSportsWheelbase());
            }
            else
            {
                wheelbase = null;
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseLeft,
                    false);
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseRight,
                    false);
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseTop,
                    false);
            }
        }
        
        /// <summary>
        /// Loads the wheelbase's color, brightness and toggle from the current LED profile, or
        /// falls back to default orange with the existing brightness and toggle when nothing is
        /// saved. First throws if the saved data lacks a Wheelbase entry. The brightness slider
        /// stays usable when LEDs are on or any wheelbase assist state is set.
        /// </summary>
        private void OnProfileChange()
        {
            var loadedSerializables = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            
            Color color;
            
            if (loadedSerializables == null || loadedSerializables.IsNull())
            {
                _hasSavedColor = false;
                color = defaultOrangeColor;
            }
            else
            {
                _hasSavedColor = true;
                color = loadedSerializables.deviceDefaultColor
                    .First(x => x.Key == SimDeviceType.Wheelbase).Val;
    
                BrightnessLeds = loadedSerializables.deviceDefaultBrightness
                    .First(x => x.Key == SimDeviceType.Wheelbase).Val;
                    
                LedToggle = loadedSerializables.deviceDefaultLedToggle
                    .First(x => x.Key == SimDeviceType.Wheelbase).Val;
            }
            
            _toggleButtonHandler.SetButtonState(LedToggle, true);
            
            SetColorPickerCanvasGroupEnabled(LedToggle);
            
            bool state = 
                LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Wheelbase);
            
            SetBrightnessSliderCanvasGroupEnabled(LedToggle || state);
                
            // Picker and base layer are set last so they use the brightness and toggle just
            // loaded.
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(color, true, BrightnessLeds);
            
            SetBaseColor(color);
        }

        /// <summary>
        /// Acts only when no profile color was saved; needs wheelbase to be assigned, as it reads
        /// its DefaultSolidColor.
        /// </summary>
        public void SetStartColor()
        {
            if (!_hasSavedColor)
            {
                // With no saved profile color, the picker and base layer take the device's own
                // default solid color, and the picker takes the current LED brightness.
                _colorPickerHSV.SetColorAndPickerPositionFromRGB(
                    ConverterUtil.ConvertSystemColorToUnityColor(wheelbase.DefaultSolidColor), true, BrightnessLeds);
                SetBaseColor(ConverterUtil.ConvertSystemColorToUnityColor(wheelbase.DefaultSolidColor));
            }
        }

        /// <summary>
        /// Order matters: buffers and the wheelbase field are set before SetStartColor reads them,
        /// and the start color is applied even to a wheelbase without LEDs, which then returns
        /// before cameras and index maps are touched.
        /// </summary>
        public static void SetUpForNewWheelbase(SimSportsWheelbase wheelbase)
        {
            if (wheelbase == null)
            {
                return;
            }
            // A new double buffer per wheelbase, sized from its Leds; the render path writes into
            // the buffer fetched here.
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(wheelbase.Leds);
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            Instance.wheelbase = wheelbase;
            Instance.SetStartColor();

            if (!Instance.wheelbase.HasLEDs() || Instance.wheelbase.GetDeviceIdentifier().DeviceClass == SimDeviceClass.None)
            {
                return;
            }

            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseLeft,
                true);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseRight,
                true);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseTop,
                true);
            
            Instance.indexMapLeft = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseLeft,
                WheelbaseLedStripSide.Left);

            Instance.indexMapTop = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseTop,
                WheelbaseLedStripSide.Top);

            Instance.indexMapRight = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseRight,
                WheelbaseLedStripSide.Right);

            // Send frame time follows the render rate divided by the sync count; e.g. a target of
            // 60 with a sync count of 2 gives 30 and a frame time of 1000 / 30 ≈ 33.3 ms. Below 1
            // the rate is clamped to 1, giving 1000 ms.
            var frameRateRenderTarget = FPSTarget.Target / DeviceRenderingDirector.GetSyncCount();

            if (frameRateRenderTarget < 1)
            {
                frameRateRenderTarget = 1;
            }

            Instance.wheelbase?.CommunicationService?.SetFrameTimeTargetAndBufferSize(
                1000f /
                frameRateRenderTarget);
        }

        /// <summary>
        /// Builds a flat map from LED position to texel index: each strip on the side reads one
        /// texture row, row 0 or the top row, and LED j reads column j. Example: texture 32 wide
        /// and 4 high, LedStripLength 26, second strip on the top row: entry 26 + j maps to 32 × 3
        /// + j = 96 + j. Texture width must be at least LedStripLength, or entries run into the
        /// next row.
        /// </summary>
        private static int[] CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier cameraIdentifier,
            WheelbaseLedStripSide ledStripSide)
        {
            // Remapping here.
            var ledStripIndexes = Instance.wheelbase.LedStripIndexesPerSideDict[ledStripSide];
            var indexMap = new int[Instance.wheelbase.LedStripLength * ledStripIndexes.Count];
            
            var deviceClass = Instance.wheelbase.GetDeviceIdentifier()
                .DeviceClass;
            
            var camera = CameraRenderer.GetCameraRendererCamera(cameraIdentifier);

            for (int i = 0; i < ledStripIndexes.Count; i++)
            {
                var textureHeightIndex =
                    Instance.GetTexelHeightForLedStrip(ledStripIndexes[i],
                        camera.renderTexture.height, deviceClass);
                
                for (int j = 0; j < Instance.wheelbase.LedStripLength; j++)
                {
                    indexMap[i * Instance.wheelbase.LedStripLength + j] =
                        camera.renderTexture.width * textureHeightIndex + j;
                }
            }

            return indexMap;
        }
        

        #region UIEvents
        /// <summary>
        /// Passes brightness 1 to the picker, resets the base color to default orange, then
        /// notifies the master that profile data changed.
        /// </summary>
        public void OnClickDefaultColorButton()
        {
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultOrangeColor, false, 1);
            SetBaseColor(defaultOrangeColor);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Reapplies the picker's full-brightness color so SetBaseColor blacks out or restores the
        /// base layer for the new toggle, then updates both panels and notifies the master.
        /// </summary>
        public void OnLedToggle(bool state)
        {
            LedToggle = state;
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetColorPickerCanvasGroupEnabled(state);

            bool brightnessState = state ||
                LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Wheelbase);
            
            SetBrightnessSliderCanvasGroupEnabled(brightnessState);
            
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// With state true the canvas group component is disabled, so its alpha and interactable
        /// settings stop taking effect on the panel; with state false they apply again.
        /// </summary>
        private void SetColorPickerCanvasGroupEnabled(bool state)
        {
            _ColorPickerCanvasGroup.enabled = !state;
        }

        private void SetBrightnessSliderCanvasGroupEnabled(bool state)
        {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Registered as the picker's drag action: updates LEDs and overlays without notifying the
        /// master; SetColorDragEnd adds that notification.
        /// </summary>
        public void SetColorDrag(UnityEngine.Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
        }

        public void SetColorDragEnd(UnityEngine.Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
            LedMediatorMaster.ProfilesUpdated();
        }
        #endregion

        /// <summary>
        /// BaseColor keeps the requested color; the base layer gets it, or black when LEDs are
        /// toggled off, and the UI overlays get it with each channel scaled by BrightnessLeds. E.g.
        /// orange (1, 0.48, 0) at brightness 0.5 shows (0.5, 0.24, 0) on the overlays, while the
        /// base layer stays unscaled until ApplyBrightnessToColors.
        /// </summary>
        public static void SetBaseColor(Color color)
        {
            BaseColor = color;

            if (!LedToggle)
            {
                color = Color.black;
            }

            for (int i = 0; i < Instance.ledLayerBase.Count; i++)
            {
                Instance.ledLayerBase[i] = color;
            }

            SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds,
                color.g * BrightnessLeds, color.b * BrightnessLeds));
        }

        private static void SetAllLEDOverlaysColor(Color color)
        {
            var ledImages =
                PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Wheelbase);

            foreach (var ledImage in ledImages)
            {
                ledImage.color = color;
            }
        }

        /// <summary>
        /// Exposes the double buffer's transmission-side buffer, while the render path keeps
        /// writing into the buffer fetched after each swap.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission()
        {
            return Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }
        
        /// <summary>
        /// The three setters differ only in side: each stores its frame, marks it received and runs
        /// a render pass for that side.
        /// </summary>
        private static void SetTexture2DTop(Unity.Collections.NativeArray<Color32> nativeArray)
        {
            Instance._nativeArrayTop = nativeArray;
            Instance._nativeArrayTopReceived = true;
            RenderColorsToDevice(WheelbaseLedStripSide.Top);
        }

        private static void SetTexture2DLeft(Unity.Collections.NativeArray<Color32> nativeArray)
        {
            Instance._nativeArrayLeft = nativeArray;
            Instance._nativeArrayLeftReceived = true;
            RenderColorsToDevice(WheelbaseLedStripSide.Left);
        }

        private static void SetTexture2DRight(Unity.Collections.NativeArray<Color32> nativeArray)
        {
            Instance._nativeArrayRight = nativeArray;
            Instance._nativeArrayRightReceived = true;
            RenderColorsToDevice(WheelbaseLedStripSide.Right);
        }

        /// <summary>
        /// Runs once per camera readback. Returns early when LED communication is disabled, no
        /// wheelbase is set, a save is queued while the unsaved-settings bit is set, or the
        /// wheelbase has no LEDs.
        /// </summary>
        private static void RenderColorsToDevice(WheelbaseLedStripSide stripSide)
        {
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
            {
                return;
            }
            
            var wheelbase = Instance.wheelbase;

            if (wheelbase == null)
            {
                return;
            }
            
            if (wheelbase.SaveCommandInQueue &&
                wheelbase[Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase.WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status)
            {
                return;
            }
            
            if (!wheelbase.HasLEDs())
            {
                return;
            }

            CheckMediatorState();

            var state = Instance.mediatorState;

            // Game and Idle copy this side's texels, Game filling transparent texels from the base
            // layer; Menu, IdleNoEffects and Quitting overwrite the whole buffer from the base
            // layer.
            switch (state)
            {
                case LedMediatorState.Game:
                    SetColorsFromRenderTextures(true, stripSide);
                    break;
                case LedMediatorState.Menu:
                    SetColorsFromBaseLayer();
                    break;
                case LedMediatorState.Idle:
                    SetColorsFromRenderTextures(false, stripSide);
                    break;
                case LedMediatorState.IdleNoEffects:
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    // While quitting, every render pass starts the master's quit-wait coroutine
                    // after writing the base color.
                    if (Instance.mediatorState == LedMediatorState.Quitting)
                    {
                        CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance
                            .CO_waitForColorOnQuit());
                    }
                        
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A send happens only after all three sides have arrived since the last send, so each
            // device frame combines one readback per side. Brightness is applied before the swap,
            // and the new write buffer is fetched right after it.
            if (Instance._nativeArrayTopReceived &&
                Instance._nativeArrayLeftReceived &&
                Instance._nativeArrayRightReceived)
            {
                Instance._nativeArrayTopReceived = false;
                Instance._nativeArrayLeftReceived = false;
                Instance._nativeArrayRightReceived = false;
                ApplyBrightnessToColors();
                Instance._ledColorDoubleBuffer.SwapBuffer();
                Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
                wheelbase.CommunicationService?.SendAllLedsWithAction(true, Instance.use16BitColors);
            }
            else
            {
                return;
            }
            
            // The remaining steps only redraw the debug texture, and only while debugging in play
            // mode with graphics updates needed.
            if (GraphicsOptimization.graphicsUpdateNotNeeded)
            {
                return;
            }

            if (!DebugManager.IsDebugging)
            {
                return;
            }
            
            if (!Application.isPlaying)
            {
                return;
            }
            
            // For the debug renderer:
            Instance.materialrenderVizualizationLeft.mainTexture = Instance._texture2DCombined;
            Instance.materialrenderVizualizationTop.mainTexture = Instance._texture2DCombined;
            Instance.materialrenderVizualizationRight.mainTexture = Instance._texture2DCombined;
            
            // Wipes to transparent black, then paints each LED at (index in strip, strip index)
            // from _ledColorBuffer as fetched after the swap.
            Instance._texture2DCombined.SetPixels(Instance.clearTextureColorArr);

            foreach (WheelbaseLed led in Instance._ledColorBuffer.GetBuffer())
            {
                Instance._texture2DCombined.SetPixel(led.IndexInStrip, led.StripIndex, led.Color);
            }
            
            Instance._texture2DCombined.Apply();
        }
        
        private static void CheckMediatorState()
        {
            Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
        }
        
        /// <summary>
        /// Copies base-layer entry i into LED i with priority 0, so the buffer must hold no more
        /// LEDs than the 156 base-layer entries.
        /// </summary>
        private static void SetColorsFromBaseLayer()
        {
            var ledBuffer = Instance._ledColorBuffer.GetBuffer();
            
            for (int i = 0; i < ledBuffer.Count; i++)
            {
                SimDeviceLed led = ledBuffer[i];
                led.Color = Instance.ledLayerBase[i];
                led.ColorPriority = 0;
            }
        }
        
        /// <summary>
        /// Fills only the LEDs of the given side. A fully transparent texel takes the base-layer
        /// color when useBaseLayerColor is true and that color is neither black nor clear; any
        /// color with r, g and b all below clearColor becomes black; the result is stored in
        /// reverse strip order.
        /// </summary>
        private static void SetColorsFromRenderTextures(bool useBaseLayerColor, WheelbaseLedStripSide stripSide)
        {
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
            {
                return;
            }

            var wheelbase = Instance.wheelbase;
            var ledStripIndexes = wheelbase.LedStripIndexesPerSideDict[stripSide];

            var ledBuffer = Instance._ledColorBuffer.GetBuffer();

            for (int i = 0; i < ledStripIndexes.Count; i++)
            {
                var (message, indexMap) = Instance.GetNativeArrayAndIndexMap(stripSide);
                
                // idxOffset places strip number ledStripIndexes[i] in the device buffer; with
                // LedStripLength 26 and strip index 2, j = 0 lands at 25 + 52 = 77 and j = 25 at
                // 52.
                var idxOffset = wheelbase.LedStripLength * ledStripIndexes[i];

                var idx1 = i * wheelbase.LedStripLength;
                
                for (int j = 0; j < wheelbase.LedStripLength; j++)
                {
                    Color color = Color.black;

                    if (useBaseLayerColor)
                    {
                        color = Instance.ledLayerBase[i];
                    }

                    // Texel lookup through the map built in CalculateIndexMapForWheelbaseSide; in
                    // Idle a transparent texel stays clear here and then becomes black under the
                    // threshold below.
                    Color colorTemp = message[indexMap[idx1 + j]];

                    if (colorTemp == Color.clear)
                    {
                        if (color != Color.black && color != Color.clear)
                        {
                            colorTemp = color;
                        }
                    }

                    if (colorTemp.r < Instance.clearColor.r && colorTemp.g < Instance.clearColor.g&& colorTemp.b < Instance.clearColor.b)
                    {
                        colorTemp = Color.black;
                    }

                    // The strip order is inverted in the device.
                    ledBuffer[(wheelbase.LedStripLength - 1) - j + idxOffset].Color = colorTemp;
                }
            }
        }

        private (Unity.Collections.NativeArray<Color32>message, int[] indexMap) GetNativeArrayAndIndexMap(WheelbaseLedStripSide stripSide)
        {
            return stripSide switch
            {
                WheelbaseLedStripSide.Left => (Instance._nativeArrayLeft, Instance.indexMapLeft),
                WheelbaseLedStripSide.Top => (Instance._nativeArrayTop, Instance.indexMapTop),
                WheelbaseLedStripSide.Right => (Instance._nativeArrayRight,Instance.indexMapRight),
                _ => throw new ArgumentOutOfRangeException(nameof(stripSide), stripSide, null)
            };
        }
        
        /// <summary>
        /// Returns the last row when the device class's entry marks this strip as using the top of
        /// the texture, else row 0; a class with no entry also gets 0. If several entries share the
        /// class, the last one wins. stripIndex must be within that entry's list.
        /// </summary>
        private int GetTexelHeightForLedStrip(int stripIndex, int textureHeight, SimDeviceClass deviceClass)
        {
            var usesTopOfTexture = false;
            var wasSuccessful = false;
            
            foreach (var kvp in ledStripUsesTopOfTexture)
            {
                if (kvp.Key == deviceClass)
                {
                    usesTopOfTexture = kvp.Val[stripIndex];
                    wasSuccessful = true;
                }
            }

            if (!wasSuccessful)
            {
                return 0;
            }

            if (!usesTopOfTexture)
            {
                return 0;
            }
            
            return textureHeight - 1;
        }

        /// <summary>
        /// Scales every LED in the write buffer just before a swap: by IdleModeBrightness in Idle,
        /// by BrightnessLeds in every other state. Unity's Color multiply scales alpha as well as
        /// r, g and b.
        /// </summary>
        private static void ApplyBrightnessToColors()
        {
            var ledBuffer = Instance._ledColorBuffer.GetBuffer();

            foreach (var led in ledBuffer)
            {
                if (Instance.mediatorState == LedMediatorState.Idle)
                {
                    led.Color *= LedMediatorMaster.IdleModeBrightness;
                    continue;
                }
                
                led.Color *= BrightnessLeds;
            }
        }
    }
}
