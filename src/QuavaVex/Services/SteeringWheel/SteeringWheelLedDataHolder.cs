using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;
using UnityEngine;

namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// LED settings of one wheel that are not stored in its HIO objects: RPM light control, the
    /// shift light preset, the optimal shift point and the pit limiter. Changes are raised as
    /// events for the LED mediator.
    /// </summary>
    public class SteeringWheelLedDataHolder : IDisposable
    {
        /// <summary>
        /// The default LED colour of the devices, the same as the wheel's DefaultSolidColor.
        /// </summary>
        public static Color assOrange = new Color(1f, 57f / 255f, 0f);

        private SimSportsSteeringWheel steeringWheel;

        public bool pitLimiterEnabled = true;
        public LedColor ActiveOSPColor { get; set; } = new LedColor();
        public bool ProfileOverridesSimControl { get; set; }
        public float OSPAudioVolume { get; set; }
        public bool SmoothTransitionMode { get; private set; }
        public OSPModeType OspMode { get; private set; }
        public RpmLedControlMode RpmLedControlMode { get; private set; }

        private ShiftLightDropdownSettings shiftLightDropdownSetting;
        public ShiftLightDropdownSettings ShiftLightDropdownSetting
        {
            get => shiftLightDropdownSetting;
            set
            {
                if (value == shiftLightDropdownSetting) return;
                shiftLightDropdownSetting = value;
                ShiftLightDropdownSettingChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler RpmModeChangedEvent;
        public event EventHandler SmoothTransitionModeChangedEvent;
        public event EventHandler ShiftLightDropdownSettingChangedEvent;
        public event EventHandler<OSPModeType> OSPModeChangedEvent;

        public SteeringWheelLedDataHolder(SimSportsSteeringWheel steeringWheel)
        {
            this.steeringWheel = steeringWheel;
        }

        public void SetSmoothTransitionMode(bool smoothTransitionMode)
        {
            if (smoothTransitionMode == SmoothTransitionMode) return;
            SmoothTransitionMode = smoothTransitionMode;
            SmoothTransitionModeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        public void SetOSPMode(OSPModeType mode)
        {
            if (mode == OspMode) return;
            OspMode = mode;
            OSPModeChangedEvent?.Invoke(this, mode);
        }

        /// <summary>
        /// The profile's own limits win when it overrides sim control; otherwise a running sim
        /// drives the lights and without one the shift light preset does.
        /// </summary>
        public void SetRpmControlModeBasedOnRunningSim()
        {
            RpmLedControlMode mode = ProfileOverridesSimControl ? RpmLedControlMode.Color
                : GlobalData.IsASimRunning ? RpmLedControlMode.SimControl : RpmLedControlMode.Preset;
            if (mode == RpmLedControlMode) return;
            RpmLedControlMode = mode;
            RpmModeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies of the wheel's RPM lights with limits from the shift light preset: the lights come
        /// on in steps from 0.5 to 1 of the RPM range, left to right, from the centre out or from
        /// the sides in, and all blink at the top.
        /// </summary>
        public List<HIO_RPMLED> GetRpmLedGroupAutoControl()
        {
            List<HIO_RPMLED> rpmLeds = steeringWheel.HIODevice.LEDsRPM;
            int count = rpmLeds.Count;
            int stepCount = ShiftLightDropdownSetting == ShiftLightDropdownSettings.LEFTTORIGHT ? count : (count + 1) / 2;
            List<HIO_RPMLED> result = new List<HIO_RPMLED>();
            for (int i = 0; i < count; i++)
            {
                int fromSide = Math.Min(i, count - 1 - i);
                int step = ShiftLightDropdownSetting switch
                {
                    ShiftLightDropdownSettings.CENTERTOSIDE => stepCount - 1 - fromSide,
                    ShiftLightDropdownSettings.SIDETOCENTER => fromSide,
                    _ => i
                };
                HIO_RPMLED autoLed = new HIO_RPMLED(rpmLeds[i]);
                autoLed.SetLimitActive(0.5f + 0.5f * step / Math.Max(1, stepCount - 1));
                autoLed.SetLimitBlink(1f);
                result.Add(autoLed);
            }
            return result;
        }

        public void SetAbsoluteEncoderLedsColor(int encoderIndex, LedColor ledColor)
        {
            steeringWheel.HIODevice.AbsoluteEncoders[encoderIndex].SetColorDefault(ledColor.color);
        }

        public void SetPushButtonLedColor(int buttonIndex, Color colorPressed, Color colorUnpressed)
        {
            steeringWheel.HIODevice.Buttons[buttonIndex].SetDefaultAndPressedColors(colorUnpressed, colorPressed);
        }

        public void SetSwitchLedColor(int switchIndex, Color colorPressed, Color colorUnpressed)
        {
            steeringWheel.HIODevice.RockerSwitches[switchIndex].SetDefaultAndPressedColors(colorUnpressed, colorPressed);
        }

        /// <summary>
        /// Drops every handler and the wheel, so a disposed wheel raises nothing.
        /// </summary>
        public void Dispose()
        {
            RpmModeChangedEvent = null;
            SmoothTransitionModeChangedEvent = null;
            ShiftLightDropdownSettingChangedEvent = null;
            OSPModeChangedEvent = null;
            steeringWheel = null;
        }
    }
}
