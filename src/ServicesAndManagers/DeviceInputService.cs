using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using Mediators.Handbrake;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;
using UnityEngine;

// Get correct device input from incoming device input, to be used in mocks or setting the mediators
namespace ServicesAndManagers
{
    /// <summary>
    /// Singleton that maps each input kind to a device kind and reads the latest value from
    /// whichever device of that kind is connected. Most readings come back as 0 to 1, and a missing
    /// device or bad index gives 0.
    /// </summary>
    public class DeviceInputService : SingletonMonoBehaviour<DeviceInputService>
    {
        [SerializeField]
        private List<SerializableEnumPair<DeviceInputType, SimDeviceType>> deviceInputTypeToDeviceTypeMap;
        private Dictionary<DeviceInputType, SimDeviceType> _dictDeviceInputTypeToDeviceTypeMap;
        /// <summary>
        /// Static and keyed by device type, so it holds at most one device per type and a newer
        /// connection of the same type replaces the older one. Being static, it outlives the
        /// instance.
        /// </summary>
        private static readonly Dictionary<SimDeviceType, SimSportsDevice> DeviceDict = new Dictionary<SimDeviceType, SimSportsDevice>();

        // Verify the device input type and device type maps have corresponding values
        private void Awake()
        {
            var simDeviceNames = Enum.GetNames(typeof(SimDeviceType));
            var simDeviceValues = Enum.GetValues(typeof(SimDeviceType));
            _dictDeviceInputTypeToDeviceTypeMap = new Dictionary<DeviceInputType, SimDeviceType>();
            
            // Awake pairs each input type with a device type by name. An input type maps to the
            // first device type name it contains, for example SteeringWheelButton to
            // SteeringWheel.
            foreach (DeviceInputType deviceInputType in Enum.GetValues(typeof(DeviceInputType)))
            {
                var hasMatch = false;
                for (var i = 0; i < simDeviceNames.Length; i++)
                {
                    // This is a substring match in enum declaration order, so a device name
                    // contained in another device name can capture inputs meant for the longer
                    // one.
                    if (!deviceInputType.ToString().Contains(simDeviceNames[i]))
                        continue;
                        
                    _dictDeviceInputTypeToDeviceTypeMap[deviceInputType] = (SimDeviceType)simDeviceValues.GetValue(i);
                    hasMatch = true;
                    break;
                }

                // An unmatched input type is only reported and is left out of the map, so
                // GetDeviceInput throws KeyNotFoundException for it.
                if (!hasMatch) {
                    ErrorInformer.AddErrorWithTrace($"No Sim Device Type found for Device Input Type {deviceInputType}");
                }
            }
        }

        private void Start() {
            // Subscribes to a static event and never unsubscribes, so the handler keeps this
            // instance referenced after it is destroyed.
            QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += OnMediatorDeviceChangedEvent;
        }

        // Whenever device is connected or disconnected, update what device gets input from
        private void OnMediatorDeviceChangedEvent(object sender, DeviceChangedEventArgs e) {
            if (e.eventType == DeviceChangedEventType.Added) {
                // The device must already be in the manager's connected list, or the connect event
                // is ignored and the previous device of that type stays in place.
                if (!QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.ConnectedSimSportsDevices.TryGetValue(e.deviceId, out var simDevice)) { 
                    return;
                }

                DeviceDict[e.deviceIdentifier.DeviceType] = simDevice;
            } else {
                // Any event other than Connected removes by device type alone, so disconnecting
                // one device drops whichever device of that type is current.
                DeviceDict.Remove(e.deviceIdentifier.DeviceType);
            }
        }

        private bool CheckIfCurrentInputDeviceWasRemoved(int removedDeviceId, SimSportsDevice currentDevice) {
            return currentDevice != null && removedDeviceId == currentDevice.GetDeviceHashId();
        }
        
        // Returns an input from a device, depends on type of device and type of input
        public static float GetDeviceInput(DeviceInputType inputType, int buttonIndex = -1, SelectorIndicatorIdentifierInput secondaryIndex = SelectorIndicatorIdentifierInput.BUTTON)
        {
            // The indexer throws if inputType has no entry, and Instance must exist, so this is
            // only valid after Awake has run.
            switch (SingletonMonoBehaviour<DeviceInputService>.Instance._dictDeviceInputTypeToDeviceTypeMap[inputType]) {
                case SimDeviceType.SteeringWheel:
                    return DeviceInputService.GetSteeringWheelInput(inputType, buttonIndex, secondaryIndex);
                case SimDeviceType.Wheelbase:
                    return DeviceInputService.GetWheelbaseInput(inputType);
                case SimDeviceType.Pedal:
                    return DeviceInputService.GetPedalInput(inputType);
                case SimDeviceType.Handbrake:
                    return DeviceInputService.GetHandbrakeInput();
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the stored device is not a T.
        /// </summary>
        private static bool GetSimSportsDeviceFromDict<T>(SimDeviceType deviceType, out T device) where T : SimSportsDevice {
            if (DeviceDict.TryGetValue(deviceType, out var simDevice)) {
                device = (T)simDevice;
                return true;
            }
            device = null;
            return false;
        }
        
        /// <summary>
        ///  Get Normalized input from Handbrake
        /// </summary>
        /// <returns> A float value representing Handbrake Input </returns>
        private static float GetHandbrakeInput() {
            if (!GetSimSportsDeviceFromDict<QuavaVex.SimSportsDevices.Devices.Handbrake.SimSportsHandbrake>(SimDeviceType.Handbrake, out var simHandbrake)) {
                return 0;
            }
            
            if (simHandbrake.InputMode == HandbrakeInputModes.Button) {
                // In button mode the raw button field is returned unnormalized.
                return simHandbrake.GetHandbrakeInputHolder(PedalPin.Throttle).button;
            }
            
            // A 16-bit reading is scaled over 0..65535, for example 32768 gives about 0.5.
            return NormalizationUtil.GetNormalizedValue(
                simHandbrake.GetHandbrakeInputHolder(PedalPin.Throttle).gamepad
                , 0f, 65535f);
        }

        /// <summary>
        ///  Gets Normalized input from a pedal, type specified by input enum. Throttle, brake or clutch
        /// </summary>
        /// <param name="inputType"> Way to specify which pedal to read from </param>
        /// <returns> A float value representing Pedal Input </returns>
        private static float GetPedalInput(DeviceInputType inputType) {
            if (!GetSimSportsDeviceFromDict<QuavaVex.SimSportsDevices.Devices.Pedals.SimSportsPedal>(SimDeviceType.Pedal, out var simPedal)) {
                return 0f;
            }
            
            // Any input type other than brake or clutch reads the throttle pin.
            var indexFromInputType = inputType switch {
                DeviceInputType.PedalBrake => PedalPin.Brake,
                DeviceInputType.PedalClutch => PedalPin.Clutch,
                _ => PedalPin.Throttle
            };
            
            return NormalizationUtil.GetNormalizedValue(
                simPedal.GetPedalInputHolder(indexFromInputType).gamepad
                , 0f, 65535f);
        }
        
        /// <summary>
        ///  Gets deadzone or response curve from a pedal holder, type specified by pin. Throttle, brake or clutch
        /// </summary>
        /// <param name="pedalInputHolder"> struct of pedal information </param>
        /// <param name="pin"> Way to specify which pedal to read from </param> 
        /// <returns> Pedal Input as deadzone or response curve </returns>
        private static int GetPedalInputFromInputHolder(Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.PedalInputHolder pedalInputHolder, PedalPin pin) {
            if (!GetSimSportsDeviceFromDict<QuavaVex.SimSportsDevices.Devices.Pedals.SimSportsPedal>(SimDeviceType.Pedal, out var simPedal)) {
                return 0;
            }
            
            // AnalogPins is indexed by the pin enum's integer value, so the pin order must match
            // the array order.
            return simPedal.AnalogSettings.AnalogPins[(int) pin].ResponseCurveActive 
                ? pedalInputHolder.responseCurve 
                : pedalInputHolder.deadzone;
        }

        /// <summary>
        ///  Gets normalized wheel angle input or normalized absolute torque input
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="inputType"> Enum type that specifies which input user wishes to read from. Torque or angle</param>
        /// <returns> A float value representing Wheelbase Input </returns>
        private static float GetWheelbaseInput(DeviceInputType inputType) {
            if (!GetSimSportsDeviceFromDict<SimSportsWheelbase>(SimDeviceType.Wheelbase, out var simWheelbase)) {
                return 0f;
            }
            
            switch (inputType) {
                case DeviceInputType.WheelbaseAngle:

                    // Get Max Angle of set profile
                    var maxAngle =  simWheelbase.GetProfileSetting(simWheelbase.CurrentProfile, WheelbaseProfileSettings.addr_max_angle);

                    // Get angle of Wheelbase
                    return Mathf.Clamp( simWheelbase.InputActual / (float) maxAngle + 0.5f, 0f, 1f);

                case DeviceInputType.WheelbaseTorque:
                    // Direction is dropped, so both torque signs give the same reading. Math.Abs
                    // on int.MinValue would throw OverflowException if CurrentTorque is an int.
                    var absoluteValueTorque = Math.Abs(simWheelbase.CurrentTorque);
                    var maxMotorCurrent = simWheelbase[WheelbaseHardwareSettings.addr_max_motor_current];

                    // Fixed range of 20 to 4000. The motor-current value read above does not take
                    // part in this result.
                    return NormalizationUtil.GetNormalizedValue(absoluteValueTorque, 20f, 4000f, true);
                default:
                    return 0f;
            }
        }

        /// <summary>
        ///  Gets normalized input from steering wheel HIO devices, from buttons, rotary, to switches or clutch paddles
        /// </summary>
        /// <param name="inputType"> Enum type that specifies which type of input user wishes to read from </param>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <param name="secondaryIndex"> Some devices require a secondary index, for example IncrementalEncoder, KinkySwitch, RotaryEncoder and RockerSwitch </param>
        /// <returns> A float value representing Steering Wheel Input </returns>
        private static float GetSteeringWheelInput(DeviceInputType inputType, int index, SelectorIndicatorIdentifierInput secondaryIndex) {
            // index selects within the list for that input kind, and secondaryIndex picks a side,
            // direction or position where the kind needs one.
            return inputType switch {
                DeviceInputType.SteeringWheelButton => GetButtonInput(index),
                DeviceInputType.SteeringWheelClutch => GetClutchInput(index),
                DeviceInputType.SteeringWheelRockerSwitch => GetRockerSwitchInput(index, secondaryIndex),
                DeviceInputType.SteeringWheelThumbEncoder => GetThumbEncoderInput(index, secondaryIndex),
                DeviceInputType.SteeringWheelKinkySwitch => GetKinkySwitchInput(index, secondaryIndex),
                DeviceInputType.SteeringWheelRotary => GetRotaryInput(index, secondaryIndex),
                _ => 0f
            };
        }

        /// <summary>
        ///  Gets normalized input from steering wheel HIO Button
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <returns> A float value representing the Input of a Steering Wheel Button, whether it is pressed or not</returns>
        private static float GetButtonInput(int index) {
            if (!GetSimSportsDeviceFromDict<SimSportsSteeringWheel>(SimDeviceType.SteeringWheel, out var simSteeringWheel)) {
                return 0f;
            }
            
            var buttons = simSteeringWheel.HIODevice.Buttons;

            if (index < 0 || index >= buttons.Count) {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for button input");
                return 0f;
            }

            // A press reads as exactly 1, otherwise 0.
            return buttons[index].Pressed ? 1 : 0;
        }
        
        /// <summary>
        ///  Gets normalized input from steering wheel HIO Clutch
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <returns> A float value representing the Input of a Clutch, whether it is pressed or what value it has</returns>
        private static float GetClutchInput(int index) {
            if (!GetSimSportsDeviceFromDict<SimSportsSteeringWheel>(SimDeviceType.SteeringWheel, out var simSteeringWheel)) {
                return 0f;
            }
            
            var clutches = simSteeringWheel.HIODevice.Clutches;

            if (index < 0 || index >= clutches.Count) {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for clutch input");
                return 0f;
            }
            
            var clutchReading = clutches[index];

            // In button mode a paddle reads 0 or 1. Otherwise its analog Value is passed through
            // as it is.
            if (clutchReading.Mode == PaddleMode.Button) {
                return clutchReading.Pressed ? 1 : 0;
            }

            return clutchReading.Value;
        }

        /// <summary>
        ///  Gets normalized input from steering wheel HIO Rocker Switch
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <param name="secondaryIndex"> Way to indicate what side of the switch is being pressed </param>
        /// <returns> A float value representing the Input of a Rocker Switch, whether it is pressed or not</returns>
        private static float GetRockerSwitchInput(int index, SelectorIndicatorIdentifierInput secondaryIndex) {
            if (!GetSimSportsDeviceFromDict<SimSportsSteeringWheel>(SimDeviceType.SteeringWheel, out var simSteeringWheel)) {
                return 0f;
            }
            
            var rockerSwitches = simSteeringWheel.HIODevice.RockerSwitches;

            if (index < 0 || index >= rockerSwitches.Count) {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for rocker switch input");
                return 0f;
            }
            
            var switchReading = rockerSwitches[index];

            // BUTTON is the minus side and BUTTON2 the plus side. Any other selector always reads
            // 0.
            var switchValue = secondaryIndex switch {
                SelectorIndicatorIdentifierInput.BUTTON => switchReading.PressedMinus,
                SelectorIndicatorIdentifierInput.BUTTON2 => switchReading.PressedPlus,
                _ => false
            };

            return switchValue ? 1 : 0;
        }

        /// <summary>
        ///  Gets normalized input from steering wheel HIO Incremental Encoder (Thumb wheel)
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <param name="secondaryIndex"> Way to indicate direction of rolling </param>
        /// <returns> A float value representing the Input of a Thumb Wheel, whether it was rolled or not and in which direction</returns>
        private static float GetThumbEncoderInput(int index, SelectorIndicatorIdentifierInput secondaryIndex) {
            if (!GetSimSportsDeviceFromDict<SimSportsSteeringWheel>(SimDeviceType.SteeringWheel, out var simSteeringWheel)) {
                return 0f;
            }
            
            var incEncoders = simSteeringWheel.HIODevice.Encoders;

            if (index < 0 || index >= incEncoders.Count)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for incremental encoder input");
                return 0f;
            }
            
            var encoderReading = incEncoders[index];

            // TURNRIGHT reads the minus pulse and TURNLEFT the plus pulse. Pulses are edge flags,
            // so they read 1 only while the device reports a pulse.
            var secondaryValue = secondaryIndex switch {
                SelectorIndicatorIdentifierInput.TURNRIGHT => encoderReading.PulsedMinus,
                SelectorIndicatorIdentifierInput.TURNLEFT => encoderReading.PulsedPlus,
                _ => false
            };

            return secondaryValue ? 1 : 0;
        }

        
        /// <summary>
        ///  Gets normalized input from steering wheel HIO KinkySwitch
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <param name="secondaryIndex"> Way to indicate direction of press </param>
        /// <returns> A float value representing the Input of a Kinky Switch, whether it is pressed or not and in which direction</returns>
        private static float GetKinkySwitchInput(int index, SelectorIndicatorIdentifierInput secondaryIndex) {
            if (!GetSimSportsDeviceFromDict<SimSportsSteeringWheel>(SimDeviceType.SteeringWheel, out var simSteeringWheel)) {
                return 0f;
            }
            
            var kinkySwitches = simSteeringWheel.HIODevice.KinkySwitches;

            if (index < 0 || index >= kinkySwitches.Count) {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for kinky switch input");
                return 0f;
            }
            
            var switchReading = kinkySwitches[index];

            // The hat direction is converted once so the eight directional cases below can compare
            // it directly with the requested selector.
            var direction = DirectionUtil.HatDirectionToSelectorIndicator(switchReading.HatDirection);

            var secondaryValue = secondaryIndex switch {
                SelectorIndicatorIdentifierInput.BUTTON => switchReading.PressedMiddle,
                SelectorIndicatorIdentifierInput.UP => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.DOWN => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.LEFT => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.RIGHT => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.UP_RIGHT => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.DOWN_RIGHT => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.DOWN_LEFT => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.UP_LEFT => direction == secondaryIndex,
                SelectorIndicatorIdentifierInput.TURNRIGHT => switchReading.PulsedMinus,
                SelectorIndicatorIdentifierInput.TURNLEFT => switchReading.PulsedPlus,
                _ => false
            };
            
            return secondaryValue ? 1 : 0;
        }
        
        /// <summary>
        ///  Gets normalized input from steering wheel HIO RotaryEncoder
        ///  DATA DICTIONARY MANAGEMENT
        /// </summary>
        /// <param name="index"> Index within the List of HID Devices of the specified type. This index will be different from the index indicated in the SSW Utility </param>
        /// <param name="secondaryIndex"> Way to indicate direction of turning. Can also be used to indicate position, POSITION_X or TURN</param>
        /// <returns> A float value representing the Input of a Rotary Switch, whether it is on a certain position or not, or if it was turned in a certain direction</returns>
        private static float GetRotaryInput(int index, SelectorIndicatorIdentifierInput secondaryIndex) {
            if (!GetSimSportsDeviceFromDict<SimSportsSteeringWheel>(SimDeviceType.SteeringWheel, out var simSteeringWheel)) {
                return 0f;
            }
            
            var encoders = simSteeringWheel.HIODevice.AbsoluteEncoders;

            if (index < 0 || index >= encoders.Count) {
                ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for rotary encoder input");
                return 0f;
            }
            
            var encoderReading = encoders[index];

            // POSITION0 to POSITION11 test equality with AbsolutePosition. Any position outside 0
            // to 11 always reads 0.
            var secondaryValue = secondaryIndex switch {
                SelectorIndicatorIdentifierInput.TURNRIGHT => encoderReading.PulsedMinus,
                SelectorIndicatorIdentifierInput.TURNLEFT => encoderReading.PulsedPlus,
                SelectorIndicatorIdentifierInput.POSITION0 => encoderReading.AbsolutePosition == 0,
                SelectorIndicatorIdentifierInput.POSITION1 => encoderReading.AbsolutePosition == 1,
                SelectorIndicatorIdentifierInput.POSITION2 => encoderReading.AbsolutePosition == 2,
                SelectorIndicatorIdentifierInput.POSITION3 => encoderReading.AbsolutePosition == 3,
                SelectorIndicatorIdentifierInput.POSITION4 => encoderReading.AbsolutePosition == 4,
                SelectorIndicatorIdentifierInput.POSITION5 => encoderReading.AbsolutePosition == 5,
                SelectorIndicatorIdentifierInput.POSITION6 => encoderReading.AbsolutePosition == 6,
                SelectorIndicatorIdentifierInput.POSITION7 => encoderReading.AbsolutePosition == 7,
                SelectorIndicatorIdentifierInput.POSITION8 => encoderReading.AbsolutePosition == 8,
                SelectorIndicatorIdentifierInput.POSITION9 => encoderReading.AbsolutePosition == 9,
                SelectorIndicatorIdentifierInput.POSITION10 => encoderReading.AbsolutePosition == 10,
                SelectorIndicatorIdentifierInput.POSITION11 => encoderReading.AbsolutePosition == 11,
                _ => false
            };
            
            return secondaryValue ? 1 : 0;
        }
    }
}
