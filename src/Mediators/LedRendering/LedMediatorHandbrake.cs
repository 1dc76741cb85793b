using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SteeringWheel;
using Display.Profile;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Manager;
using Mediators.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Mediators.LedRendering
{
	public class LedMediatorHandbrake : ServicesAndManagers.SingletonMonoBehaviour<LedMediatorHandbrake>
	{
		[SerializeField] private Color clearColor = new Color(7f / 255f, 7f / 255f, 7f / 255f);
		[SerializeField] private PedalProgrammedLedEffect programmedLedEffect = PedalProgrammedLedEffect.InputFullStrip;
		[SerializeField] private Material materialrenderVizualization = null;
		[SerializeField] private Material materialrenderVizualizationClutch = null;
		private Color     defaultOrangeColor;
		private Texture2D _texture2D;

		private Color[]                     clearTextureColorArr = new Color[] { Color.black };
		[Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
		private         Unity.Collections.NativeArray<Color32>       _nativeArray;
		[SerializeField]
		private         LedMediatorState                    mediatorState;
		private SimSportsHandbrake handbrake = null;
		
		[SerializeField]
		private List<Color> ledLayerBase = null;
		
		public static Color BaseColor      = new Color(1f, 123f / 255f, 0f);
		private static Color InputColor     = Color.red;
		public static float  BrightnessLeds = 1f;
		public static bool   LedToggle      = true;

		private LedColorDoubleBuffer _ledColorDoubleBuffer;
		private LedColorBuffer       _ledColorBuffer;
		
		[SerializeField]
		private CanvasGroup          _BrightnessSliderCanvasGroup;
		[SerializeField]
		private CanvasGroup          _ColorPickerCanvasGroup;

		[SerializeField]
		private LEDColorPickerHSV    _colorPickerHSV;
		[SerializeField]
		private ToggleButtonHandler  _toggleButtonHandler;
		[SerializeField]
		private Button               _defaultColorButton;

		[SerializeField]
		private MeshRenderer[]                       pedalLEDRenderer;
		[SerializeField]
		private MeshRenderer[]                       pedalLEDGlow;

		private bool showHandBrakeInputVisual = false;

		#region Unity functions

		private void Start()
		{
			GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;

			_colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
			_colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
			_toggleButtonHandler.AddToToggleButtonDelegate(this.OnLedToggle);
			this._defaultColorButton.onClick.AddListener(this.OnClickDefaultColorButton);
			ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

			
			CameraRenderer.AddAsyncRenderAction((cam, index) =>
			{
				RenderColorsToDevice(cam.buffer.GetNativeArray(index));
			}, CameraRendererCameraIdentifier.RTTHandbrake);

			ledLayerBase = new List<Color>();
			// Nine base entries are made. SetColorsFromBaseLayer indexes this list by LED, so a
			// device with more than nine LEDs would run past its end.
			for (int i = 0; i < 9; i++)
			{
				ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
			}
			defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
			
			BrightnessLeds = 1;
			_toggleButtonHandler.SetButtonState(LedToggle, true);
		}

		private void Update()
		{
			if (handbrake == null) return;
		}
		
		#endregion

		#region set the profile

		private              bool hasSavedColor = false;
		
		/// <summary>
		/// Is called when the profile has changed, to change the color setup to saved state.
		/// </summary>
		private void OnProfileChange()
		{
			DefaultLEDSerializables profile = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

			Color color;
			// With no saved entry for the handbrake, the default orange is used and brightness and
			// toggle keep their current values.
			if (profile == null || profile.IsNull() || !profile
				    .deviceDefaultColor.Exists(x => x.Key == SimDeviceType.Handbrake))
			{
				hasSavedColor = false;
				color = defaultOrangeColor;
			}
			else
			{
				hasSavedColor =  true;
				color = profile.deviceDefaultColor.First(x => x.Key == SimDeviceType.Handbrake).Val;
				
				// This assumes that when a colour is saved for the handbrake, brightness and
				// toggle entries exist too; First throws otherwise.
				BrightnessLeds = profile.deviceDefaultBrightness.First(x => x.Key == SimDeviceType.Handbrake).Val;
				LedToggle      = profile.deviceDefaultLedToggle .First(x => x.Key == SimDeviceType.Handbrake).Val;
				this._toggleButtonHandler.SetButtonState(LedToggle, true);
			}

			_toggleButtonHandler.SetButtonState(LedToggle, true);
			SetColorPickerCanvasGroupEnabled(LedToggle);
			bool assistActive = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Handbrake);
			SetBrightnessSliderCanvasGroupEnabled(LedToggle || assistActive);

			_colorPickerHSV.SetColorAndPickerPositionFromRGB(color, true, BrightnessLeds);
			SetBaseColor(color);
			// Without a connected handbrake only the UI and base layer are updated.
			if (MediatorHandbrakeMaster.CurrentHandbrake == null) return;
			// Brightness is applied per channel. A colour of (1, 0.5, 0) at brightness 0.4 becomes
			// (0.4, 0.2, 0).
			Color dimmedColor = new Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds);
			// The device is only written and saved when its stored RGB differs from the target,
			// which avoids a save on every profile switch.
			if (ConverterUtil.ConvertUnityColorToSystemColor(LedToggle
				    ? ColorUnityColorToLEDConversionUtil.GetLEDColor(dimmedColor)
				    : Color.black) != MediatorHandbrakeMaster.CurrentHandbrake.RGB)
			{
				MediatorHandbrakeMaster.CurrentHandbrake.LedService.SetRGB(
					ConverterUtil.ConvertUnityColorToSystemColor(LedToggle
						? dimmedColor
						: Color.black), true, true);
				MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrake(-1f);
			}
		}
		
		/// <summary>
		/// Sets start color, only called when a new profile is added.
		/// This is because the first profile in the list, the selected one ,will always be called from MediatorDeviceManager -> OnProfileChange()
		/// </summary>
		public void SetStartColor()
		{
			// Without a saved profile colour, the device's own default colour is used. This needs
			// handbrake to be set already, which SetUpForNewHandbrake ensures before calling here.
			if (!hasSavedColor)
			{
				Color color = ConverterUtil.ConvertSystemColorToUnityColor(handbrake.DefaultSolidColor);
				Instance._colorPickerHSV.SetColorAndPickerPositionFromRGB(color, true, BrightnessLeds);
				SetBaseColor(color);
				return;
			}

			OnProfileChange();
		}

		#endregion
		
		#region setup for new handbrake

		public static void SetUpForNewHandbrake(SimSportsHandbrake handbrake)
		{
			// The double buffer is sized from this handbrake's LEDs and rebuilt for each newly
			// added device.
			Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(handbrake.Leds);
			// The write buffer must be taken before the first frame reaches RenderColorsToDevice.
			Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
			
			Instance.handbrake = handbrake;
			Instance.SetStartColor();
		} 
		
		private void SetClearColorArray()
        {
			Instance.clearTextureColorArr = new Color[_texture2D.width * _texture2D.height];
		}

		#endregion

		#region Assist increase check

		/// <summary>
		/// Called when a device is added or removed. Only handbrake changes are handled.
		/// </summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="deviceChangedEventArgs">To see what type of action that have been performed</param>
		private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
		{
			if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Handbrake) return;
			// As for the pedals, the handbrake camera only renders while a handbrake is connected.
			CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTHandbrake, deviceChangedEventArgs.eventType == DeviceChangedEventType.Added);

			switch (deviceChangedEventArgs.eventType)
			{
				case DeviceChangedEventType.Added:
					SetUpForNewHandbrake(MediatorHandbrakeMaster.CurrentHandbrake);
					break;
				default:
					// Any event other than Added clears the handbrake, which stops device
					// rendering in RenderColorsToDevice.
					handbrake = null;
					break;
			}
		}
		#endregion

		#region Input from UI

		/// <summary>
		/// UI button call
		/// </summary>
		public void OnClickDefaultColorButton()
        {
			Color color = handbrake != null ? ConverterUtil.ConvertSystemColorToUnityColor(handbrake.DefaultSolidColor) : defaultOrangeColor;
			// The default colour is shown at full brightness in the picker, but BrightnessLeds
			// itself is left unchanged.
			_colorPickerHSV.SetColorAndPickerPositionFromRGB(color, false, 1);
			SetBaseColor(color);
			LedMediatorMaster.ProfilesUpdated();
		}
		
		/// <summary>
		/// Once called it toggles the input leds on the mixer on or off
		/// </summary>
		public void OnLedToggle(bool state)
		{
			LedToggle = state;
			
			//Refresh the ledLayerBase 
			SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
			
			SetColorPickerCanvasGroupEnabled(state);
			LedMediatorMaster.ProfilesUpdated();
		}

		/// <summary>
		/// Enables or disables the colorPicker canvas group, to prevent clicking in the colorPicker when no input LEDs nor 
		/// LEDs as aid
		/// </summary>
		/// <param name="state"></param>
		private void SetColorPickerCanvasGroupEnabled(bool state) { _ColorPickerCanvasGroup.enabled = !state; }
		
		/// <summary>
		/// Enables or disables the brightness slider canvas group, so that it can't be pressed when LEDs aren't showing 
		/// </summary>
		/// <param name="state"></param>
		private void SetBrightnessSliderCanvasGroupEnabled(bool state) { _BrightnessSliderCanvasGroup.enabled = !state; }
		
		/// <summary>
		/// Only activated while the user is dragging the RBC, not setting the profile
		/// </summary>
		public void SetColorDrag(Color color, float brightness)
        {
			BrightnessLeds = brightness;
			SetBaseColor(color);
		}

		/// <summary>
		/// In peak shifting mode, care is taken to fix the color when the user releases the mouse (click of RBC)
		/// </summary>
		/// <param name="color"></param>
		public void SetColorDragEnd(Color color, float brightness)
		{
			BrightnessLeds = brightness;
			SetBaseColor(color);
			LedMediatorMaster.ProfilesUpdated();
		}
		
		/// <summary>
		/// Changes the base color to the color picked by the user, this is the base color used for all mediators and functions.
		/// </summary>
		public static void SetBaseColor(Color color)
		{
			BaseColor = color;
			
			// BaseColor keeps the picked colour even when the LEDs are off, so turning them back
			// on restores it; only the layer and preview go black.
			if (!LedToggle) color = Color.black;
			
			for (int i = 0; i < Instance.ledLayerBase.Count; i++)
			{
				Instance.ledLayerBase[i] = color;
			}

			// The preview overlays get brightness applied here, while the device colours get it
			// later in ApplyBrightnessToColors.
			SetAllLEDOverlaysColor(new UnityEngine.Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds));
		}
		#endregion

		#region Input visuals
		public static void SetHandbrakeInputVisualsState(bool state)
		{
			Instance.showHandBrakeInputVisual = state;
		}

		#endregion
		#region Get buffer for possible external use

		/// <summary>
		/// Returns a reference to the buffer object.
		/// The returned buffer is no longer valid when <see cref="SwapBuffer"/> is called.
		/// </summary>
		/// <returns>The buffer</returns>
		public static LedColorBuffer GetBufferForTransmission()
		{
			return Instance._ledColorDoubleBuffer.GetBufferForTransmission();  
		}

		#endregion
		#region Color change and transmission to the handbrake

		/// <summary>
		/// Sets the color of the LED overlay images of the handbrake in the UI
		/// </summary>
		private static void SetAllLEDOverlaysColor(Color color)
		{
			foreach (Image image in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Handbrake))
			{
				image.color = color;
			}
		}
		
		/// <summary>
		/// Sets the colors of the 3D model of the pedalset LEDs
		/// </summary>
		private static void Set3DModelColor(Color color)
		{
			foreach (MeshRenderer meshRenderer in Instance.pedalLEDRenderer)
			{
				meshRenderer.material.color = color;
				meshRenderer.material.SetColor("_EmissionColor", color);
			}

			foreach (MeshRenderer meshRenderer in Instance.pedalLEDGlow)
			{
				meshRenderer.material.color = new Color(color.r, color.g, color.b, meshRenderer.material.color.a);
				meshRenderer.material.SetColor("_EmissionColor", color);
			}
		}
		
		/// <summary>
		/// Every frame and thus every time the render texture is updated, this function grabs the render texture to begin
		/// processing it
		/// </summary>
		private static void RenderColorsToDevice(Unity.Collections.NativeArray<Color32> colors)
        {
			if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication)) return;
			// The render buffer holds three equal slices; only the middle third is this device's.
			// With 30 pixels this reads pixels 10 to 19. Any remainder from integer division is
			// dropped.
			colors = colors.GetSubArray(colors.Length / 3, colors.Length / 3); // Only use the middle third
			// Stored so SetColorsFromRenderTextures can read the slice later in the same frame; it
			// stays valid only until the camera buffer changes.
			Instance._nativeArray = colors;
	    
			if (!Application.isPlaying) return;
			SimSportsHandbrake handbrake = Instance.handbrake;
			if (handbrake == null) return;

			//Get and set mediator state, unique per mediator
			CheckMediatorState();

			//Set colors from layerbase layer or render texture or idle mode
			switch (Instance.mediatorState)
			{
				case LedMediatorState.Game:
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
					// Quitting shares the base layer path with IdleNoEffects and also waits for
					// the final colour to reach the device before exit.
					if (Instance.mediatorState == LedMediatorState.Quitting)
					{
						//Start corutine for waiting for the color to be set correctly, when the application is quitting
						CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance.CO_waitForColorOnQuit());
					}

					//Set Programmed effects, just as when in game, so that indicators still show on quit and in idle when no effects
					SetColorsFromProgrammedEffect();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			//Apply brightness to colors
			ApplyBrightnessToColors();

			//Swap buffers of colors, so that the new colors are transferred to handbrake mixer in device thread (colors are the 
			//ones on the transmission buffer).
			Instance._ledColorDoubleBuffer.SwapBuffer();
			Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
			handbrake.LedService.SetAllLedsWithAction(true); //Refresh all LEDs oon the device. NOT optimized to only send one packet that have changed leds, spammed every frame.
		}
		#endregion //Update color

		#region Mediator Logic

		/// <summary>
		/// Control what state the handbrake mediator is in
		/// </summary>
		private static void CheckMediatorState()
		{
			// A HiCan-connected handbrake is held in Menu state while the app has focus, whatever
			// the master state is.
			if (MediatorHandbrakeMaster.CurrentHandbrake?.UsbConnectionType == SimDeviceUsbConnectionType.HiCan && GraphicsOptimization.currentFocus)
			{
				Instance.mediatorState = LedMediatorState.Menu;
			}
			else
			{
				Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;;
			}
		}

		#endregion

		#region Mediatorstates

		/// <summary>
		/// The color ledLayerBase when in idle mode, in game is also the base set of color, each RenderTexture set it's layer to the color set by the user 
		/// </summary>
		private static void SetColorsFromBaseLayer()
		{
			List<SimDeviceLed> leds = Instance._ledColorBuffer.GetBuffer();
			for (int i = 0; i < leds.Count; i++)
			{
				SimDeviceLed led = leds[i];
				led.Color = Instance.ledLayerBase[i];
				led.ColorPriority = 0;
			}
		}

		/// <summary>
		/// Sets the LED-colors from the render texture that is connected to the Shader. One color per LED-marker/object, 
		/// for each 'light'. E.g color 66,66,66 for SPEED , color 35,87,39 for RPM LED 1, etc.
		/// Important, for the XRH Sim-Racing the colors is set in shader, which in turn colors this render texture
		/// </summary>
		private static void SetColorsFromRenderTextures(bool useBaseLayerColor)
        {
			if(Instance.handbrake == null) return;
			if (!Application.isPlaying || ApplicationQuitManager.IsQuitting) return;
			
			//Get length for number of lights
			int length = Instance.handbrake.Leds.Count;
			int start = 0;
			
			//Set colors, looping over each LED of the handbrake from start
			List<SimDeviceLed> leds = Instance._ledColorBuffer.GetBuffer();
			for (int i = start; i < length + start; i++)
			{
				Color newCol = Color.black; //Set to default black
				if (useBaseLayerColor)
				{ 
					newCol = Instance.ledLayerBase[i];
				}
				
				// The LED index is used directly as the pixel index, so the slice must hold at
				// least as many pixels as the handbrake has LEDs.
				Color readCol = (Color) Instance._nativeArray[i]; //=> Gets reference to single pixel set by shader => [index(0), x(int), y(int)]
				// A fully transparent pixel means the shader wrote nothing here, so the base layer
				// colour fills in, unless that colour is itself black or clear.
				if (readCol == Color.clear && newCol != Color.black && newCol != Color.clear)
				{
					readCol = newCol;
				}
				
				// Pixels darker than clearColor on all three channels count as off. With the
				// default of 7/255 per channel, a pixel of (5,5,5) becomes black.
				if (readCol.r < Instance.clearColor.r && readCol.g < Instance.clearColor.g && readCol.b < Instance.clearColor.b) readCol = Color.black;
				
				leds[i].Color = readCol;
				// Priority 150 sits above the base layer (0) and below the input bar (200), so a
				// later programmed effect can still overwrite these LEDs.
				leds[i].ColorPriority = 150;
			}
		}

        #endregion

        #region Programmed LED effect

        private static void SetColorsFromProgrammedEffect()
        {
            // When the input visual is hidden, the base colour is shown in place of the
            // pull-strength bar.
            if(!Instance.showHandBrakeInputVisual)
	        {
		        SetColorsFromBaseLayer();
		        return;
	        }
            switch (Instance.programmedLedEffect)
            {
                case PedalProgrammedLedEffect.None :
		            // With no effect, the buffer keeps whatever an earlier step wrote this frame.
		            return;
                case PedalProgrammedLedEffect.InputFullStrip :
                    Instance.SetColorsFromProgrammedEffectInputFullStrip();
                    break;
                default:
					throw new ArgumentOutOfRangeException();
            }
        }
        private void SetColorsFromProgrammedEffectInputFullStrip()
		{

			float input  = ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.Handbrake, -1, SelectorIndicatorIdentifierInput.BUTTON);

			// With zero LEDs the share is infinite and the loop does not run, so nothing is
			// written.
			int length = handbrake.Leds.Count;
			List<SimDeviceLed> leds = Instance._ledColorBuffer.GetBuffer();
			// Each LED covers an equal share of the 0..1 input. With 4 LEDs each covers 0.25, so
			// an input of 0.6 lights LEDs 0 and 1 fully, lights LED 2 at 40 percent and leaves LED
			// 3 black.
			float oneLedPercentage = 1.0f / length;
			//Set input color for all LEDs in, or below input strength
			for (int i = 0; i < length; i++)
			{
				// LEDs above priority 200 were claimed by something stronger this frame and are
				// left alone.
				if(leds[i].ColorPriority > 200)
					continue;
				Color newCol = Color.black;
				float topThisLed = oneLedPercentage * (i+1);
				float bottomThisLed = oneLedPercentage * i;
				if (input >= topThisLed)
				{
					//Set input color
					newCol = InputColor;
				}
				else if(input < topThisLed && input > bottomThisLed)
				{
					//Set dimmed input color
					newCol = InputColor * ((input - bottomThisLed) / oneLedPercentage);
				}
				leds[i].Color = newCol;
				leds[i].ColorPriority = 200;
			}
		}

		#endregion
		
		private static void ApplyBrightnessToColors()
        {
			foreach (var led in Instance._ledColorBuffer.GetBuffer())
			{
				if (Instance.mediatorState == LedMediatorState.Idle)
				{
					led.Color *= LedMediatorMaster.IdleModeBrightness;
				}
				else
				{
					led.Color *= BrightnessLeds;
				}
			}
        }
        
        #region Calc LEDs per second (FPS of LEDs)

        private static int _countThisSec;
		private static float _timeAtSecCountStart;

		[SerializeField] private bool logFps;
        #endregion
    }
}
