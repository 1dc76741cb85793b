/*
 * Holds the latest state of each steering-wheel input: push buttons, rocker switches, absolute and
 * incremental encoders, kinky switches and clutch paddles, each in an array sized from counts
 * given at construction. Decoded input arrives through the holder's Set methods. These check the
 * index against the array length, log and return false when it is too large, and otherwise forward
 * to the element. Each element setter compares new values with stored ones and returns true only
 * when something changed, so a caller can tell whether an update needs passing on. The Get methods
 * hand out the live arrays, so callers see current state directly.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.Utils;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    public class SteeringWheelInputHolder
    {
        /// <summary>
        /// Array lengths are fixed by the constructor counts; the Set methods validate indices only
        /// against these lengths.
        /// </summary>
        private PushButton[] _buttons;
        private RockerSwitch[] _rockerSwitches; 
        private AbsoluteEncoder[] _absoluteEncoders;
        private IncrementalEncoder[] _incrementalEncoders;
        private KinkySwitch[] _kinkySwitches;
        private ClutchPaddle[] _clutchPaddles;
        private SimSportsSteeringWheel _steeringWheel;

        public byte[][] latestPackets = new byte[3][];

        /// <summary>
        /// Each array is created with the matching count and passed through
        /// ArrayUtil.PopulateWithDefault before it is stored.
        /// </summary>
        public SteeringWheelInputHolder(SimSportsSteeringWheel steeringWheel, int buttonCount,
            int rockerSwitchCount, int absoluteEncoderCount, int incrementalEncoderCount,
            int kinkySwitchCount, int clutchCount)
        {
            _steeringWheel = steeringWheel;
            _buttons = ArrayUtil.PopulateWithDefault<PushButton>(new PushButton[buttonCount]);
            _rockerSwitches = ArrayUtil.PopulateWithDefault<RockerSwitch>(new RockerSwitch[rockerSwitchCount]);
            _absoluteEncoders = ArrayUtil.PopulateWithDefault<AbsoluteEncoder>(new AbsoluteEncoder[absoluteEncoderCount]);
            _incrementalEncoders = ArrayUtil.PopulateWithDefault<IncrementalEncoder>(new IncrementalEncoder[incrementalEncoderCount]);
            _kinkySwitches = ArrayUtil.PopulateWithDefault<KinkySwitch>(new KinkySwitch[kinkySwitchCount]);
            _clutchPaddles = ArrayUtil.PopulateWithDefault<ClutchPaddle>(new ClutchPaddle[clutchCount]);
        }

        /// <summary>
        /// Copies a slice of button states starting at startIndex and returns true if any button
        /// changed. For example, with 10 buttons, 4 values and startIndex 8, only buttons 8 and 9
        /// are set and the other two values are dropped.
        /// </summary>
        public bool SetRangeOfButtons(bool[] buttonsUpdate, int startIndex = 0)
        {
            bool returnValue = false;

            for (int i = 0; i < buttonsUpdate.Length; i++)
            {
                var buttonIndex = i + startIndex;
                // The loop breaks instead of continuing because every later index is also out of
                // range.
                if (buttonIndex >= _buttons.Length)
                    break;
                if(_buttons[buttonIndex].SetInputValue(buttonsUpdate[i]))
                    returnValue = true;
            }

            return returnValue;
        }

        public bool SetPushButtonMode(int buttonsIndex, PushButton.PushButtonMode mode)
        {
            // Only the upper bound is checked, so callers must pass a non-negative index.
            if (buttonsIndex >= _buttons.Length)
            {
                ErrorInformer.AddMessageWithTrace($"button index of {buttonsIndex} is too large. Button count is {_buttons.Length}", Environment.StackTrace);
                return false;
            }
            return _buttons[buttonsIndex].SetMode(mode);
        }

        public bool SetAbsoluteEncoderValues(int encoderIndex, bool[] absolutePositions, bool pulsedPlus, bool pulsedMinus, bool pulsed)
        {
            if (encoderIndex >= _absoluteEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace($"encoder Index of {encoderIndex} is too large. " +
                                                  $"Encoder count is {_absoluteEncoders.Length}", Environment.StackTrace);
                return false;
            }
            return _absoluteEncoders[encoderIndex].SetInputValues(absolutePositions, pulsedPlus, pulsedMinus, pulsed);
        }

        public bool SetAbsoluteEncoderMode(int encoderIndex, AbsoluteEncoder.AbsoluteEncoderMode mode)
        {
            if (encoderIndex >= _absoluteEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace($"encoder Index of {encoderIndex} is too large. " +
                                                  $"Encoder count is {_absoluteEncoders.Length}", Environment.StackTrace);
                return false;
            }
            return _absoluteEncoders[encoderIndex].SetMode(mode);
        }

        /// <summary>
        /// There is no bounds check here, so an out-of-range index throws IndexOutOfRangeException.
        /// </summary>
        public bool SetAbsoluteEncoderPosition(int encoderIndex, int position)
        {
            return _absoluteEncoders[encoderIndex].SetAbsolutePosition(position);
        }

        public bool SetClutchValue(int clutchIndex, ushort val)
        {
            if (clutchIndex >= _clutchPaddles.Length)
            {
                ErrorInformer.AddMessageWithTrace($"clutch Index of {clutchIndex} is too large. " +
                                                  $"Clutch count is {_clutchPaddles.Length}", Environment.StackTrace);
                return false;
            }
            return _clutchPaddles[clutchIndex].SetInputValues(val);            
        }

        public bool SetKinkySwitchValues(int kinkyIndex, List<bool> values)
        {
            if (kinkyIndex >= _kinkySwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"kinky Index of {kinkyIndex} is too large. " +
                                                  $"Kinky count is {_kinkySwitches.Length}", Environment.StackTrace);
                return false;
            }
            return _kinkySwitches[kinkyIndex].SetInputValues(values);
        }

        public bool SetKinkySwitchHatSwitchInput(int kinkyIndex, HatSwitchInput input)
        {
            if (kinkyIndex >= _kinkySwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"kinky Index of {kinkyIndex} is too large. " +
                                                  $"Kinky count is {_kinkySwitches.Length}", Environment.StackTrace);
                return false;
            }
            return _kinkySwitches[kinkyIndex].SetHatSwitchInput(input);
        }

        public bool SetIncrementalEncoderValues(int encoderIndex, bool[] values)
        {
            if (encoderIndex >= _incrementalEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace($"encoder Index of {encoderIndex} is too large. " +
                                                  $"Incremental encoder count is {_incrementalEncoders.Length}", Environment.StackTrace);
                return false;
            }
            // values[1] feeds pulsedPlus and values[0] feeds pulsedMinus, so the array needs at
            // least two elements.
            return _incrementalEncoders[encoderIndex].SetInputValues(values[1], values[0]);
        }

        public bool SetRockerSwitchInput(int rockerSwitchIndex, bool[] values)
        {
            if (rockerSwitchIndex >= _rockerSwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"encoder Index of {rockerSwitchIndex} is too large. " +
                                                  $"Incremental encoder count is {_rockerSwitches.Length}", Environment.StackTrace);
                return false;
            }
            // The bool[] overload logs and ignores arrays with fewer than two values.
            return _rockerSwitches[rockerSwitchIndex].SetInputValues(values);
        }

        public bool SetRockerSwitchMode(int rockerSwitchIndex, PushButton.PushButtonMode mode)
        {
            if (rockerSwitchIndex >= _rockerSwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace($"rocker switch index of {rockerSwitchIndex} is too large. " +
                                                  $"Rocker switch count is {_rockerSwitches.Length}", Environment.StackTrace);
                return false;
            }
            return _rockerSwitches[rockerSwitchIndex].SetMode(mode);
        }

        /// <summary>
        /// These getters return the stored arrays themselves; changes made through them act on the
        /// holder's state.
        /// </summary>
        public ClutchPaddle[] GetClutchPaddles()
        {
            return _clutchPaddles;
        }

        public AbsoluteEncoder[] GetAbsoluteEncoders()
        {
            return _absoluteEncoders;
        }

        public IncrementalEncoder[] GetIncrementalEncoders()
        {
            return _incrementalEncoders;
        }

        public PushButton[] GetButtons()
        {
            return _buttons;
        }

        public KinkySwitch[] GetKinkySwitches()
        {
            return _kinkySwitches;
        }

        public RockerSwitch[] GetRockerSwitches()
        {
            return _rockerSwitches;
        }
    }
    
    public class PushButton
    {
        public bool Pressed { get; private set; }
        public PushButtonMode Mode { get; private set; }

        /// <summary>
        /// Returns true only on a transition, so repeating the same state reports no change.
        /// </summary>
        public bool SetInputValue(bool value)
        {
            if (Pressed == value)
                return false;
            Pressed = value;
            return true;
        }

        public bool SetMode(PushButtonMode mode)
        {
            if (Mode == mode)
                return false;
            Mode = mode;
            return true;
        }
        
        /// <summary>
        /// The explicit byte values fix each mode's numeric encoding.
        /// </summary>
        public enum PushButtonMode : byte
        {
            Push = 0x00,
            Toggle = 0x01,
        }
    }

    /// <summary>
    /// Two buttons that share one mode, which is kept in both modeMinus and modePlus.
    /// </summary>
    public class RockerSwitch
    {
        public bool pressedMinus { get; private set; }
        public bool pressedPlus { get; private set; }
        public PushButton.PushButtonMode modeMinus { get; private set; }
        public PushButton.PushButtonMode modePlus { get; private set; }
        
        /// <summary>
        /// Only modeMinus is compared, and both halves are set. For example, a change from Push to
        /// Toggle sets both to Toggle and returns true; asking for Toggle again returns false.
        /// </summary>
        public bool SetMode(PushButton.PushButtonMode mode)
        {
            if (mode == modeMinus)
                return false;
            modeMinus = mode;
            modePlus = mode;
            return true;
        }

        public bool SetInputValues(bool valMinus, bool valPlus)
        {
            if (valMinus == pressedMinus && valPlus == pressedPlus)
                return false;
            pressedMinus = valMinus;
            pressedPlus = valPlus;
            return true;
        }

        /// <summary>
        /// values[0] is the minus side and values[1] the plus side; any extra values are ignored.
        /// </summary>
        public bool SetInputValues(bool [] values)
        {
            if (values.Length >= 2)
            {
                return SetInputValues(values[0], values[1]);
            }
            else
            {
                ErrorInformer.AddMessageWithTrace("Too few values in argument to set Rocker Switch inputs - input ignored", null);
                return false;
            }
        }

        /// <summary>
        /// Logs when the two halves differ and returns modeMinus either way.
        /// </summary>
        public PushButton.PushButtonMode GetMode()
        {
            if (modeMinus != modePlus)
            {
                ErrorInformer.AddMessageWithTrace($"Modes for Rocker Switch do not match! returning modeMinus", null);
            }

            return modeMinus;
        }
    }

    public class AbsoluteEncoder
    {
        public enum AbsoluteEncoderMode : byte
        {
            Incremental = 0x00,
            Absolute = 0x01,
            AbsolutePulse = 0x02,
        }
        /// <summary>
        /// position is an index into the positions array last seen, or a value set directly through
        /// SetAbsolutePosition(int).
        /// </summary>
        public int position;
        public bool pulsedPlus;
        public bool pulsedMinus;
        public bool pulsed;
        /// <summary>
        /// Starts in Absolute mode rather than the enum's zero value, Incremental.
        /// </summary>
        public AbsoluteEncoderMode mode = AbsoluteEncoderMode.Absolute;
        
        public bool SetInputValues(bool[] positions, bool pulsedPlusVal, bool pulsedMinusVal, bool pulsedVal)
        {
            bool returnVal = false;
            // The position is evaluated first, then each pulse flag; the result is true if any of
            // them changed.
            returnVal = SetAbsolutePosition(positions);
            
            if (pulsedPlusVal != pulsedPlus)
            {
                pulsedPlus = pulsedPlusVal;
                returnVal = true;
            }

            if (pulsedMinusVal != pulsedMinus)
            {
                pulsedMinus = pulsedMinusVal;
                returnVal = true;
            }

            if (pulsedVal != pulsed)
            {
                pulsed = pulsedVal;
                returnVal = true;
            }

            return returnVal;
        }

        /// <summary>
        /// The last true index wins. For example, with position 0 and input [F,T,F,T], position
        /// becomes 1 and then 3. This returns true even when the final index equals the starting
        /// one, as with position 3 and the same input. An all-false array leaves the position
        /// unchanged.
        /// </summary>
        public bool SetAbsolutePosition(bool[] positions)
        {
            bool returnVal = false;
            for (int i = 0; i < positions.Length; i++)
            {
                if (positions[i] && i != position)
                {
                    position = i;
                    returnVal = true;
                }
            }

            return returnVal;
        }

        public bool SetAbsolutePosition(int positionVal)
        {
            bool returnVal = false;
            if (positionVal != position)
            {
                position = positionVal;
                returnVal = true;
            }

            return returnVal;
        }

        public bool SetMode(AbsoluteEncoderMode mode)
        {
            if (this.mode == mode)
                return false;
            this.mode = mode;
            return true;
        }
    }

    public class IncrementalEncoder
    {
        public bool pulsedPlus;
        public bool pulsedMinus;
        
        /// <summary>
        /// Updates both pulse flags independently and returns true if either changed.
        /// </summary>
        public bool SetInputValues(bool pulsedPlusVal, bool pulsedMinusVal)
        {
            bool returnVal = false;
            if (pulsedPlusVal != pulsedPlus)
            {
                pulsedPlus = pulsedPlusVal;
                returnVal = true;
            }

            if (pulsedMinusVal != pulsedMinus)
            {
                pulsedMinus = pulsedMinusVal;
                returnVal = true;
            }

            return returnVal;
        }
    }

    public class KinkySwitch
    {
        public bool up;
        public bool down;
        public bool left;
        public bool right;
        public bool pushedIn;
        public bool pulsedPlus;
        public bool pulsedMinus;
        public HatSwitchInput hatSwitchInput;
        
        /// <summary>
        /// Expects at least 7 values in the order up, left, down, right, pushedIn, pulsedMinus,
        /// pulsedPlus; values past the seventh are ignored.
        /// </summary>
        public bool SetInputValues(List<bool> input)
        {
            var minimalList = 7;
            if (input.Count < minimalList)
            {
                ErrorInformer.AddMessageWithTrace($"Given list of inputs was too short. Count was {input.Count}," +
                                                  $" and should be {minimalList}", Environment.StackTrace);
                return false;
            }

            bool returnVal = false;
            if (up != input[0])
            {
                up = input[0];
                returnVal = true;
            }

            if (left != input[1])
            {
                left = input[1];
                returnVal = true;
            }

            if (down != input[2])
            {
                down = input[2];
                returnVal = true;
            }

            if (right != input[3])
            {
                right = input[3];
                returnVal = true;
            }

            if (pushedIn != input[4])
            {
                pushedIn = input[4];
                returnVal = true;
            }

            if (pulsedMinus != input[5])
            {
                pulsedMinus = input[5];
                returnVal = true;
            }

            if (pulsedPlus != input[6])
            {
                pulsedPlus = input[6];
                returnVal = true;
            }

            return returnVal;
        }

        /// <summary>
        /// Sets the flag for the new direction and, when the direction changed, clears the old one.
        /// For example, going from Up to Right sets right, clears up and returns true. Passing NONE
        /// sets nothing and clears the previous direction. Repeating the same input re-sets its
        /// flag and returns false.
        /// </summary>
        public bool SetHatSwitchInput(HatSwitchInput input)
        {
            var didChange = hatSwitchInput != input;

            switch (input)
            {
                    case HatSwitchInput.Up:
                        up = true;
                        break;
                    case HatSwitchInput.Down:
                        down = true;
                        break;
                    case HatSwitchInput.Right:
                        right = true;
                        break;
                    case HatSwitchInput.Left:
                        left = true;
                        break;
            }

            // Clearing runs only on a change, so the old direction always differs from the new one
            // and clearing it never undoes the flag just set.
            if (didChange)
            {
                switch (hatSwitchInput)
                {
                    case HatSwitchInput.NONE:
                        break;
                    case HatSwitchInput.Up:
                        up = false;
                        break;
                    case HatSwitchInput.Down:
                        down = false;
                        break;
                    case HatSwitchInput.Right:
                        right = false;
                        break;
                    case HatSwitchInput.Left:
                        left = false;
                        break;
                }
            }

            hatSwitchInput = input;
            return didChange;
        }
    }
}
