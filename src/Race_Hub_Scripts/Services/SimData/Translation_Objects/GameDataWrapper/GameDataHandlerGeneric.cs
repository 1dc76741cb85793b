/*
 * Keeps the latest value fed to a game data handler, in whichever typed slot its input uses, and
 * pushes a converted form of it to subscribed callbacks. Each Handle call stores the value and
 * marks the frame as changed. When the value differs from the stored one, every registered
 * Action<T> is run with the result of GetUIFriendlyGameData. Subscriptions sit in a type-keyed map
 * whose only reachable key is typeof(T), because other types are refused on add. The string and
 * time subclasses supply the conversion, picking a formatter by DataType, and ResetDataStates
 * clears the per-frame run flag between frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public abstract class GameDataHandlerGeneric<T> : GameDataHandler
    {
        /// <summary>
        /// Maps a type to a List&lt;Action&lt;TVal&gt;&gt; stored as object, created on the first
        /// add; the casts below rely on the key and the list's element type always matching.
        /// </summary>
        private readonly Dictionary<Type, object> delegateMap = new();
        private List<Action<T>> subscriptionList = new();
        /// <summary>
        /// Pending-change flag. It is cleared only inside RunActionList when a subscription list
        /// exists, so a change that arrives with no subscribers stays pending and a later Handle
        /// call runs the actions even if its value is unchanged.
        /// </summary>
        private bool runActions;
        public bool ActionsRunThisFrame { get; private set; }

        public abstract T GetUIFriendlyGameData();

        public override void ResetDataStates()
        {
            ActionsRunThisFrame = false;
            base.ResetDataStates();
        }

        public override bool SubscriptionActionsRunThisFrame() => ActionsRunThisFrame;

        /// <summary>
        /// DataChangedThisFrame is set on every call, equal value or not. With float inequality a
        /// NaN always counts as a change, since NaN != NaN.
        /// </summary>
        public override void HandleNewFloat(float newFloat)
        {
            if (newFloat != GameDataFloat)
                runActions = true;

            GameDataFloat = newFloat;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewBool(bool newBool)
        {
            if (newBool != GameDataBool)
                runActions = true;

            GameDataBool = newBool;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewString(string newString)
        {
            if (newString != GameDataString)
                runActions = true;

            GameDataString = newString;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewTime(CustomTimes newTime)
        {
            // Only totalTimeInMS decides whether subscribers run; a time with the same total but
            // other differing fields is still stored, silently.
            if (newTime.totalTimeInMS != GameDataTime.totalTimeInMS)
                runActions = true;

            GameDataTime = newTime;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewDouble(double newDouble)
        {
            if (newDouble != GameDataDoubleNormal)
                runActions = true;

            GameDataDoubleNormal = newDouble;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewDouble(CustomDouble newDouble)
        {
            // As with times, only val is compared, though the whole CustomDouble replaces the
            // stored one.
            if (newDouble.val != GameDataDouble.val)
                runActions = true;

            GameDataDouble = newDouble;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewCustomInt(CustomInt newCustomInt)
        {
            if (newCustomInt.val != GameDataCustomInt.val)
                runActions = true;

            GameDataCustomInt = newCustomInt;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        public override void HandleNewInt(int newInt)
        {
            if (newInt != GameDataInt)
                runActions = true;

            GameDataInt = newInt;
            DataChangedThisFrame = true;

            if (runActions) RunActionList();
        }

        /// <summary>
        /// The converted value is computed once and every subscriber gets that same value, in the
        /// order they were added. A callback that adds or removes a subscription during this loop
        /// invalidates the List enumerator, which throws.
        /// </summary>
        public override void RunActionList()
        {
            if (delegateMap.TryGetValue(typeof(T), out var subscriptionListObj))
            {
                var uiFriendlyGameData = GetUIFriendlyGameData();
                foreach (var func in (List<Action<T>>) subscriptionListObj)
                {
                    func.Invoke(uiFriendlyGameData);
                }

                ActionsRunThisFrame = true;
                runActions = false;
            }
        }

        /// <summary>
        /// Returns null, and stores nothing, when TVal is not T. Duplicates are allowed, so the
        /// same action added twice is invoked twice per run.
        /// </summary>
        public override Action<TVal> AddActionToSubscriptionList<TVal>(Action<TVal> action)
        {
            if (typeof(TVal) != typeof(T))
                return null;

            if (!delegateMap.TryGetValue(typeof(TVal), out var subscriptionListObj))
            {
                subscriptionListObj = new List<Action<TVal>>();
                delegateMap[typeof(TVal)] = subscriptionListObj;
            }

            ((List<Action<TVal>>) subscriptionListObj).Add(action);
            return action;
        }

        /// <summary>
        /// There is no type check here; a TVal other than T just finds no list. List.Remove drops
        /// only the first matching occurrence, so a duplicate stays subscribed and
        /// subscriptionCount reflects it.
        /// </summary>
        public override bool RemoveActionFromSubscriptionList<TVal>(Action<TVal> action, out int subscriptionCount)
        {
            if (delegateMap.TryGetValue(typeof(TVal), out var subscriptionListObj))
            {
                var subscriptionList = (List<Action<TVal>>) subscriptionListObj;
                var wasRemoved = subscriptionList.Remove(action);
                subscriptionCount = subscriptionList.Count;
                return wasRemoved;
            }

            subscriptionCount = default;
            return false;
        }

        public override bool HasSubscriptions()
        {
            return delegateMap.TryGetValue(typeof(T), out var subscriptionListObj) && ((List<Action<T>>)subscriptionListObj).Count > 0;
        }
    }
    
    [Serializable]
    public class GameDataHandlerString : GameDataHandlerGeneric<string>
    {
        
        public override string GetUIFriendlyGameData()
        {
            // Chooses the formatter by the declared input type. Unknown yields an empty string,
            // while any enum value not listed throws.
            return DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetUiCustomInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => string.Empty,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        protected string GetUiFloat()
        {
            var value = GameDataFloat;

            if (normalizeFloat)
                value = NormalizationUtil.GetNormalizedValue(value, normalizeMin, normalizeMax);

            // The float is rounded to a whole number before display. For example, with
            // normalization off, 3.7 becomes "4".
            return Mathf.RoundToInt(value).ToString();
        }

        protected string GetUiBool()
        {
            return GameDataBool.ToString();
        }

        protected virtual string GetUiString()
        {
            return GameDataString;
        }
        
        protected virtual string GetUiTime()
        {
            // When maxDecimals is off, the time's own default formatting is used; otherwise
            // GetMaxDecimals is passed through as the precision.
            return !maxDecimals ? GameDataTime.ToString() : GameDataTime.ToString(GetMaxDecimals());
        }

        protected string GetUiDouble()
        {
            // Fixed-point with GetMaxDecimals places and a culture-independent dot. For example,
            // with 3 places, 1.23456 becomes "1.235".
            return GameDataDoubleNormal.ToString("F" + GetMaxDecimals(), CultureInfo.InvariantCulture);
        }
        
        protected string GetUiCustomDouble()
        {
            var val = GameDataDouble.val;
            return val.ToString("F" + GetMaxDecimals(), CultureInfo.InvariantCulture);
        }

        protected string GetUiCustomInt()
        {
            return GameDataCustomInt.val.ToString(CultureInfo.InvariantCulture);
        }
        
        protected string GetUiInt()
        {
            return GameDataInt.ToString();
        }

        /// <summary>
        /// Sets dec to 3 on the time, then passes it to the base handler, which stores it and
        /// notifies subscribers.
        /// </summary>
        public override void HandleNewTime(CustomTimes newTime)
        {
            newTime.dec = 3;
            base.HandleNewTime(newTime);
        }
        
        

    }

    [Serializable]
    public class GameDataHandlerTime : GameDataHandlerGeneric<CustomTimes>
    {
        /// <summary>
        /// Converts the stored value of the declared input type into a CustomTimes for subscribers.
        /// Unknown yields the default CustomTimes, and unlisted enum values throw.
        /// </summary>
        public override CustomTimes GetUIFriendlyGameData()
        {
            return DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetCustomUiInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => default,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        protected CustomTimes GetUiFloat()
        {
            var value = GameDataFloat;

            if (normalizeFloat)
                value = NormalizationUtil.GetNormalizedValue(value, normalizeMin, normalizeMax);

            // Normalization, when enabled, is applied before the float is handed to the
            // CustomTimes constructor, so subscribers see the normalized time.
            return new CustomTimes(value);
        }

        protected CustomTimes GetUiBool()
        {
            // Bool cannot become a time. The error is recorded and a default CustomTimes is
            // returned, so subscribers are still invoked, with that default.
            ErrorInformer.AddErrorWithTrace("Game Data Handler Time cannot properly convert from bool. Are you using the right data type?");
            return default;
        }
        protected CustomTimes GetUiString()
        {
            // Same as bool: strings are not parsed into times, and the default value is passed on
            // after the error is recorded.
            ErrorInformer.AddErrorWithTrace("Game Data Handler Time cannot properly convert from string. Are you using the right data type?");
            return default;
        }
        protected CustomTimes GetUiTime()
        {
            return GameDataTime;
        }

        protected CustomTimes GetUiDouble()
        {
            return new CustomTimes(GameDataDoubleNormal);
        }
        
        protected CustomTimes GetUiCustomDouble()
        {
            return new CustomTimes(GameDataDouble.val);
        }
        protected CustomTimes GetCustomUiInt()
        {
            // Only the val part of the CustomInt is used to build the time.
            return new CustomTimes(GameDataCustomInt.val);
        }
        
        protected CustomTimes GetUiInt()
        {
            return new CustomTimes(GameDataInt);
        }
    }
}
