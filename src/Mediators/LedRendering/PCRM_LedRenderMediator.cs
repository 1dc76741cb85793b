/*
 * Turns prioritized data sources into LED colours. `PrioritizedTweenDataHandler` reads one source,
 * either game data or device input. It decides from that reading whether the entry is active and
 * keeps the last reading for a brightness multiplier. `LedColorPriorityHandler` wraps one such
 * entry with a colour and scales that colour by the multiplier. `RpmLedColorPriorityHandler`
 * groups these entries by priority index for one RPM LED. `GetDataAndCheckIfActive` must run
 * before `GetColor`, because the colour uses the values stored by the last read. Unity
 * serialization callbacks keep the `tween` instance matched to `tweenType`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using Mediators.Handlers.Shifter;
using Mediators.Pedals;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using Random = UnityEngine.Random;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Mediators.LedRendering
{
    public class RpmLedColorPriorityHandler
    {
        public HIO_RPMLED                                     rpmLed;
        /// <summary>
        /// One colour entry for each priority slot of the LED.
        /// </summary>
        public Dictionary<RpmLedDataPriorityIndex, LedColorPriorityHandler> ledPriorities = new Dictionary<RpmLedDataPriorityIndex, LedColorPriorityHandler>();
    }

    [Serializable]
    public class LedColorPriorityHandler
    {
        [SerializeField] private                                    ColorStyleNamesDisplay colorStyle;
        /// <summary>
        /// While this is false, every `GetColor` call overwrites `color` from the style, so a
        /// colour set directly only lasts when the override is on.
        /// </summary>
        public                                       bool           overrideColorStyle;
        [SerializeField] public PrioritizedTweenDataHandler    _tweenDataHandler = new PrioritizedTweenDataHandler();
        public                                       Color         color             = Color.black;
        public                                       bool          IsActive      => _tweenDataHandler.IsActive;
        public                                       int           PriorityLevel => _tweenDataHandler.priorityLevel;

        /// <summary>
        /// A CUSTOM tween returns the colour unscaled. Any other tween multiplies all four
        /// channels, alpha included, by the tween value. For example, (1, 0.5, 0, 1) at 0.5 gives
        /// (0.5, 0.25, 0, 0.5).
        /// </summary>
        public Color GetColor(float tweenTime)
        {
            if (!overrideColorStyle)
            {
                color = ColorStyleUtil.GetDisplayColorFromStyle(colorStyle);
            }

            return _tweenDataHandler.tweenType is TweenType.CUSTOM 
                ? color 
                : color * _tweenDataHandler.GetTweenValue(tweenTime);
        }

        public void GetDataAndCheckIfActive()
        {
            _tweenDataHandler.GetDataAndCheckIfActive();
        }

        /// <summary>
        /// A null argument keeps the current handler. Otherwise the given object is shared by
        /// reference, not copied.
        /// </summary>
        public void SetTweenDataHandler(PrioritizedTweenDataHandler tweenDataHandler)
        {
            if (tweenDataHandler == null)
            {
                return;
            }
            _tweenDataHandler = tweenDataHandler;
        }
    }

    [Serializable]
    public class PrioritizedTweenDataHandler : ISerializationCallbackReceiver
    {
        [SearchableEnum]
        public               DataPriorityType                   dataPriorityType;
        [Space]
        [ConditionalField(nameof(dataPriorityType), false  , DataPriorityType.GameData)]
        [SearchableEnum]
        public               GameDataWrapper.GameDataIdentifier identifierGameData;
        [ConditionalField(nameof(dataPriorityType), false, DataPriorityType.DeviceInput)]
        [SearchableEnum]
        public               DeviceInputType                    identifierDeviceInput;


        [ConditionalField(true, nameof(IdentifierDeviceInputIsWheelSpecific), false)]
        [SerializeField]
        SelectorIndicatorIdentifierInput wheelButtonIdentifier = SelectorIndicatorIdentifierInput.BUTTON;


        /// <summary>
        /// Decides by the enum member's name containing "SteeringWheel". It controls whether the
        /// wheel button fields are offered in the inspector.
        /// </summary>
        private                    bool     IdentifierDeviceInputIsWheelSpecific()
        {
            return dataPriorityType is DataPriorityType.DeviceInput && identifierDeviceInput.ToString().Contains("SteeringWheel");
        }

        [ConditionalField(true, nameof(IdentifierDeviceInputIsWheelSpecific), false)]
        public               int              buttonIndex;
        public               int              priorityLevel;
        [Space] [SerializeField]private GameDataWrapper.GameDataType dataType = GameDataWrapper.GameDataType.Bool;
        /// <summary>
        /// Setting this goes through validation, so an unsupported type falls back to Bool and a
        /// message is logged.
        /// </summary>
        public GameDataWrapper.GameDataType DataType
        {
            get => dataType;
            set
            {
                dataType = value;
                ValidateDataType();
            }
        }
        
        [ConditionalField(nameof(dataType), false, GameDataWrapper.GameDataType.Bool)]
        public bool invertBoolValue;

        [ConditionalField(nameof(dataType), false, GameDataWrapper.GameDataType.Float)]
        public float activeValue;

        [SerializeReference]    public  TweenBase tween;

        /// <summary>
        /// Only these two types have read logic; `ValidateDataType` resets any other type to Bool.
        /// </summary>
        private static readonly GameDataWrapper.GameDataType[] allowedDataTypes =
        {
            GameDataWrapper.GameDataType.Bool,
            GameDataWrapper.GameDataType.Float,
        };
        
        private void GetGameDataAndCheckIfActive()
        {
            // No other type has a case, so another type would leave `IsActive` and the last
            // reading unchanged from the previous read.
            switch (dataType)
            {
                case GameDataWrapper.GameDataType.Float:
                    GetFloatGameDataAndCheckIfActive();
                    break;
                case GameDataWrapper.GameDataType.Bool:
                    GetBoolGameDataAndCheckIfActive();
                    break;
            }
        }

        private bool lastBoolVal;
        private void GetBoolGameDataAndCheckIfActive()
        {
            lastBoolVal = GameDataMediator.GetGameDataBool(identifierGameData, DictEnums.DEFAULT);
            // With `invertBoolValue`, the entry is active while the game value is false.
            IsActive    = invertBoolValue ? !lastBoolVal : lastBoolVal;
            // As for device input: without a tween (flag LEDs) the on/off state is the multiplier.
            lastFloatVal = IsActive ? 1 : 0;
        }

        private float lastFloatVal;

        private void GetFloatGameDataAndCheckIfActive()
        {
            lastFloatVal = GameDataMediator.GetGameDataFloat(identifierGameData);
            // The threshold is inclusive: with `activeValue` 0.8, a reading of 0.8 is active. The
            // raw reading is kept as the multiplier.
            IsActive     = lastFloatVal >= activeValue;
        }

        private void GetDeviceDataAndCheckIfActive()
        {
            lastFloatVal = DeviceInputService.GetDeviceInput(identifierDeviceInput, buttonIndex, wheelButtonIdentifier);
            switch (dataType)
            {
                case GameDataWrapper.GameDataType.Float:
                    // The threshold is strict here, unlike for game data: with `activeValue` 0.8,
                    // a reading of 0.8 is not active.
                    IsActive = lastFloatVal > activeValue;
                    break;
                case GameDataWrapper.GameDataType.Bool:
                    // A reading of 0.5 counts as pressed and 0.49 does not. The reading is then
                    // replaced by 1 or 0.
                    lastBoolVal  = lastFloatVal >= .5f;
                    IsActive     = invertBoolValue ? !lastBoolVal : lastBoolVal;
                    lastFloatVal = IsActive ? 1 : 0;
                    break;
                default:
                    IsActive = false;
                    break;
            }
        }

        public void GetDataAndCheckIfActive()
        {
            switch (dataPriorityType)
            {
                case DataPriorityType.GameData:
                    GetGameDataAndCheckIfActive();
                    break;
                case DataPriorityType.DeviceInput:
                    GetDeviceDataAndCheckIfActive();
                    break;
                default:
                    // A source type with no read path stops the update with an exception instead
                    // of leaving a stale state.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public float GetTweenValue(float tweenTime)
        {
            if (tween == null)
            {
                // With no tween, the last reading is the multiplier: 1 or 0 for Bool, or the raw
                // value for Float game data.
                return lastFloatVal;
            }
            // Device input is eased by its own reading (a pedal at 0.3 feeds 0.3), while game data
            // is eased by the animation time.
            return dataPriorityType is DataPriorityType.DeviceInput 
                ? tween.TweenValue(lastFloatVal) 
                : tween.TweenValue(tweenTime);
        }
        
        /// <summary>
        /// Only the read methods set this, so it stays false until the first
        /// `GetDataAndCheckIfActive` call.
        /// </summary>
        public bool IsActive { get; private set; }

        public void OnBeforeSerialize()
        {
            // The instance is matched to `tweenType` before Unity writes the `SerializeReference`
            // field.
            SetTweenBasedOnTweenType();
        }

        public void OnAfterDeserialize()
        {
            // Validation runs first, so a stored unsupported type is reset to Bool before use.
            ValidateDataType();
            SetTweenBasedOnTweenType();
        }
        
        public TweenType tweenType = TweenType.LINEAR;

        private void SetTweenBasedOnTweenType()
        {
            Type       tweenObjectType = TweenBase.GetTweenObjectType(tweenType);
            // An instance that already has the right type is kept, so its settings survive.
            if (tween != null && tween.GetType() == tweenObjectType)
            {
                return;
            }
            if (tweenObjectType is null)
            {
                tween = null;
                return;
            }
            // The tween class is created through its parameterless constructor, so its settings
            // start at their defaults.
            tween = (TweenBase)Activator.CreateInstance(tweenObjectType);
        }

        private void ValidateDataType()
        {
            if (allowedDataTypes.Contains(dataType)) return;
            
            ErrorInformer.AddMessage($"Game Data Type {dataType} is not supported by Led Game Data Priorities - setting value to bool");
            dataType = GameDataWrapper.GameDataType.Bool;
        }
    }
}
