/*
 * Abstract base for handlers that each keep the latest value of one game datum in a typed slot,
 * with inspector settings for float normalization and a decimal limit. Sources push values through
 * the abstract HandleNew methods, which subclasses implement together with their subscriber lists.
 * Subclasses then read the slot chosen by DataType to build display values. Every constructed
 * handler joins one static reset event, so OnResetGamedataEvent clears all of them at once and
 * OnApplicationQuit empties that event.
 */
using System;
using Assets.Race_Hub_Scripts.Services.SimData;
using MyBox;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    [Serializable]
    public abstract class GameDataHandler
    {
        [SearchableEnum]
        [SerializeField] 
        protected GameDataIdentifier dataId;
        [SerializeField] 
        protected bool normalizeFloat;
        [SerializeField] [ConditionalField(nameof(normalizeFloat))]
        protected float normalizeMin;
        [SerializeField] [ConditionalField(nameof(normalizeFloat))]
        protected float normalizeMax;
        [SerializeField] 
        protected bool maxDecimals;
        [SerializeField] [ConditionalField(nameof(maxDecimals))] 
        protected int decimalsMax = 3;

        public Enum BackendEnum { get; set; }
        /// <summary>
        /// Starts as Unknown and returns to Unknown on reset; subclasses switch on it to pick which
        /// slot to read.
        /// </summary>
        public virtual GameDataType DataType { get; set; } = GameDataType.Unknown;
        public GameDataIdentifier DataIdentifier => dataId;
        public bool DataChangedThisFrame { get; set; }

        /// <summary>
        /// Static, so one invocation list spans all handler instances and holds a reference to each
        /// until OnApplicationQuit sets it to null.
        /// </summary>
        private static event EventHandler<EventArgs> ResetGameDataEvent;

        protected const int DefaultDecimalCount = 3;

        /// <summary>
        /// Typed value slots; the subclasses shown read only the one named by DataType.
        /// </summary>
        protected int GameDataInt;
        protected float GameDataFloat;
        protected string GameDataString;
        protected bool GameDataBool;
        protected CustomTimes GameDataTime;
        protected double GameDataDoubleNormal;
        protected CustomDouble GameDataDouble;
        protected CustomInt GameDataCustomInt;

        /// <summary>
        /// Joins the shared reset event; no per-instance unsubscribe exists here.
        /// </summary>
        public GameDataHandler()
        {
            ResetGameDataEvent += OnResetGameData;
        }

        public abstract void RunActionList();

        void OnResetGameData(object o, EventArgs args)
        {
            ResetGameData();
        }

        public void ResetGameData()
        {
            // The virtual state reset runs first so overrides clear their own per-frame flags
            // along with the data.
            ResetDataStates();
            DataType = GameDataType.Unknown;
            GameDataInt = 0;
            GameDataFloat = 0;
            GameDataString = null;
            GameDataBool = false;
            GameDataTime = new CustomTimes();
            GameDataDoubleNormal = 0;
            GameDataDouble = new CustomDouble();
            GameDataCustomInt = new CustomInt();
        }

        public virtual void ResetDataStates()
        {
            DataChangedThisFrame = false;
        }

        public void SetDataIdentifier(GameDataIdentifier dataIdentifier)
        {
            dataId = dataIdentifier;
        }

        public abstract Action<TVal> AddActionToSubscriptionList<TVal>(Action<TVal> action);
        public abstract bool RemoveActionFromSubscriptionList<TVal>(Action<TVal> action, out int subscriptionCount);
        public abstract bool HasSubscriptions();
        public abstract bool SubscriptionActionsRunThisFrame();
        public abstract void HandleNewFloat(float newFloat);
        public abstract void HandleNewBool(bool newBool);
        public abstract void HandleNewString(string newString);
        public abstract void HandleNewTime(CustomTimes newTime);
        public abstract void HandleNewDouble(double newDouble);
        public abstract void HandleNewDouble(CustomDouble newDouble);
        public abstract void HandleNewCustomInt(CustomInt newCustomInt);
        public abstract void HandleNewInt(int newInt);
        
        /// <summary>
        /// decimalsMax counts only when maxDecimals is ticked; with maxDecimals off and decimalsMax
        /// 5 this still returns 3.
        /// </summary>
        protected int GetMaxDecimals() { return maxDecimals ? decimalsMax : DefaultDecimalCount; }

        public static void OnResetGamedataEvent()
        {
            // Raised with a null sender and does nothing when no handler has subscribed since the
            // last quit.
            ResetGameDataEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void OnApplicationQuit()
        {
            ResetGameDataEvent = null;
        }
    }
}
