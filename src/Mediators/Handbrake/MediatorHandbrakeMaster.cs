/*
 * Singleton that finds the connected handbrake, polls it, and relays its data and events to the
 * handbrake sub-panels and to registered listeners. CO_GetActiveHandbrake picks the first
 * handbrake the device manager reports, subscribes to its property events and starts the input and
 * mode polling coroutines. The property handler only stores events in fields and a queue; Update
 * then hands them to the listener lists. Settings go into the default profile at once, but the
 * device save waits for a countdown held in saveDelay, and IsSaving keeps to one save coroutine at
 * a time.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Manager;
using Mediators.Pedals;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.Localization;

namespace Mediators.Handbrake
{
    public class MediatorHandbrakeMaster : SingletonMonoBehaviour<MediatorHandbrakeMaster>, IMasterMediator
    {
        /// <summary>
        /// Static so sub-panels and other callers reach the device without the instance; null while
        /// no handbrake is found.
        /// </summary>
        public static SimSportsHandbrake CurrentHandbrake { get; private set; }
        /// <summary>
        /// Set together with CurrentHandbrake by the device search, and checked by callers that
        /// must not act without a device.
        /// </summary>
        public static bool               HandbrakeFound;
        public static bool               IsSaving { get; private set; }

        [SerializeField] private ContentPanelHandler          contentPanelHandler;
        [SerializeField] private MediatorHandbrakeCalibration mediatorHandbrakeCalibration;
        [SerializeField] private MediatorHandbrakeMap         mediatorHandbrakeMap;

        /// <summary>
        /// True while CO_GetActiveHandbrake runs, so a device change during a search doesn't start
        /// a second search.
        /// </summary>
        private bool    _gettingActiveHandbrake;
        private Coroutine _coroutineHandbrakeInput;
        private Coroutine _coroutineHandbrakeModePeriodically;

        private List<Action>                          _newHandbrakeActions               = new List<Action>();
        private List<Action>                          _onPanelEnableActions              = new List<Action>();
        private List<Action>                          _onPanelDisableActions             = new List<Action>();
        private List<Action<HandbrakeInputHolder[]>>  _onInputHolderChangedActions       = new List<Action<HandbrakeInputHolder[]>>();
        private List<Action<DevicePropertyEventArgs>> _onDevicePropertyChangedActions    = new List<Action<DevicePropertyEventArgs>>();
        /// <summary>
        /// Holds only the latest analog input; readings that arrive before the next Update
        /// overwrite earlier ones.
        /// </summary>
        private HandbrakeInputHolder[]                _lastHandbrakeInput                = new HandbrakeInputHolder[1];
        private bool                                  _handbrakeInputUpdated;
        /// <summary>
        /// A concurrent queue, so the property handler can add to it while Update drains it.
        /// </summary>
        private readonly ConcurrentQueue<DevicePropertyEventArgs> _lastDeviceEventArgs = new ConcurrentQueue<DevicePropertyEventArgs>();
        private bool                                              _handbrakeEventArgsUpdated;

        [SerializeField] private LocalizedString fileBrowserImportTitleText;
        [SerializeField] private LocalizedString userDialogAskCancelText;
        [SerializeField] private LocalizedString userDialogAskAcceptText;
        [SerializeField] private LocalizedString userDialogAskWarningText;

        [SerializeField]
        private                  float saveDelayDefaultSeconds = 60;
        public                   float saveDelay               = 1;
        public                   Coroutine saveCoroutine     ;
        /// <summary>
        /// Set before a profile is applied and waited on until other code sets it back to false.
        /// </summary>
        public bool profileIsApplying { get; set; }

        private List<SubPanelMediatorBase> _subPanelMediators = new List<SubPanelMediatorBase>();
        /// <summary>
        /// Cached and reused by the mode-polling coroutine rather than allocating a new wait object
        /// every second.
        /// </summary>
        private readonly WaitForSecondsRealtime waitForSecondsHandbrakeMode = new WaitForSecondsRealtime(1);
        // Called on the frame when a script is enabled just before
        // any of the Update methods is called the first time.
        private void Start()
        {
            StartCoroutine(CO_GetActiveHandbrake());

            GlobalDeviceManager.DeviceChangedEvent             += OnDeviceChangedEvent;
            HandbrakeProfileManager.profileAddedEvent += OnProfileAddedEvent;

            // If a handbrake is already listed, the search started above runs to its end without
            // yielding, so it finishes before these Init calls register their actions.
            _subPanelMediators.Add(mediatorHandbrakeCalibration);
            _subPanelMediators.Add(mediatorHandbrakeMap);
            foreach (var subPanelMediatorBase in _subPanelMediators) subPanelMediatorBase.Init();
        }

        private void OnDestroy()
        {
            GlobalDeviceManager.DeviceChangedEvent    -= OnDeviceChangedEvent;
            HandbrakeProfileManager.profileAddedEvent -= OnProfileAddedEvent;
        }

        // Update is called once per frame
        private void Update()
        {
            // Input goes out only while a connected handbrake exists; the property events below
            // are delivered even without one.
            if (CurrentHandbrakeIsValid())
            {
                if (_handbrakeInputUpdated)
                {
                    _handbrakeInputUpdated = false;
                    // Listeners get the latest input array at most once per frame, however many
                    // readings arrived since the last frame.
                    ActionUtil.RunActionListWithArguments(_onInputHolderChangedActions, _lastHandbrakeInput);
                }
            }

            if (_handbrakeEventArgsUpdated)
            {
                _handbrakeEventArgsUpdated = false;
                while (_lastDeviceEventArgs.TryDequeue(out var devicePropertyEventArgs))
                {
                    ActionUtil.RunActionListWithArguments(_onDevicePropertyChangedActions, devicePropertyEventArgs);
                }
                _lastDeviceEventArgs.Clear();

                // After each batch of property events, the product graphics switch to the
                // handbrake.
                PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Handbrake);
            }
        }

        private static bool CurrentHandbrakeIsValid()
        {
            SimSportsHandbrake currentHandbrake = CurrentHandbrake;
            return currentHandbrake != null && currentHandbrake.connected;
        }

        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            // Any handbrake add or removal re-runs the search; if a search is already running, the
            // guard makes the new call return at once.
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Handbrake) return;
            CoroutineHandler.StartCoroutineExternal(CO_GetActiveHandbrake());
        }

        private void OnProfileAddedEvent(object sender, SimSportsHandbrakeProfileXML e)
        {
            if (!CurrentHandbrakeIsValid())
                return;
            // A newly added profile is applied straight to the connected handbrake.
            StartCoroutine(CO_ApplyProfileToCurrentHandbrake(e));
        }

        private IEnumerator CO_GetActiveHandbrake()
        {
            if (_gettingActiveHandbrake)
                yield break;
            _gettingActiveHandbrake = true;

            List<SimSportsHandbrake> simSportsHandbrakes = GlobalDeviceManager.GetAllDevicesOfType<SimSportsHandbrake>();

            // With no handbrake left, listeners are told the previous one was removed before the
            // static state is cleared.
            if (simSportsHandbrakes.Count == 0)
            {
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentHandbrake, DeviceChangedEventType.Removed);
                CurrentHandbrake = null;
                HandbrakeFound = false;
            }

            // Polls every half second until a handbrake appears; the coroutine stays alive
            // meanwhile, so _gettingActiveHandbrake stays true.
            while (simSportsHandbrakes.Count == 0)
            {
                simSportsHandbrakes = GlobalDeviceManager.GetAllDevicesOfType<SimSportsHandbrake>();
                yield return new WaitForSeconds(0.5f);
            }

            // The old input loop is stopped so only one loop polls the newly chosen handbrake.
            if (_coroutineHandbrakeInput != null)
            {
                StopCoroutine(_coroutineHandbrakeInput);
            }

            // With several handbrakes connected, the first one returned is used.
            CurrentHandbrake = simSportsHandbrakes[0];
            HandbrakeFound = true;
            CurrentHandbrake.PropertyChangedEvent += OnHandbrakePropertyChangedEvent;
            _coroutineHandbrakeInput = StartCoroutine(CO_GetHandbrakeInput());

            // The mode loop ends by itself once the handbrake is invalid and then clears this
            // field, so it is only restarted here when not running.
            if (_coroutineHandbrakeModePeriodically == null)
            {
                _coroutineHandbrakeModePeriodically = StartCoroutine(CO_GetHandbrakeModePeriodically());
            }
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentHandbrake, DeviceChangedEventType.Added);
            

            // New-handbrake actions run after the Added notice and after polling has started.
            ActionUtil.RunActionList(_newHandbrakeActions);

            _gettingActiveHandbrake = false;
        }

        private IEnumerator CO_GetHandbrakeInput()
        {
            while (true)
            {
                if (ApplicationQuitManager.IsQuitting)
                    yield break;
                
                // Without a device or without focus, the loop idles one frame at a time instead of
                // exiting, so it resumes by itself.
                if (!CurrentHandbrakeIsValid() || !GraphicsOptimization.currentFocus)
                {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                CurrentHandbrake.analogService.GetAnalogInputsWithAction();
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator CO_GetHandbrakeModePeriodically()
        {
            while (CurrentHandbrakeIsValid())
            {
                GetHandbrakeMode();
                // The mode is read every frame while the panel is shown and focused, otherwise
                // once per realtime second.
                if (panelEnabled && GraphicsOptimization.currentFocus)
                {
                    yield return null;
                    continue;
                }
                yield return waitForSecondsHandbrakeMode;
            }

            _coroutineHandbrakeModePeriodically = null;
        }

        public static void SaveSettingsToCurrentHandbrake(float delay = -1)
        {
            // A negative delay, the default, means saveDelayDefaultSeconds. For example, calling
            // with no argument gives 60 s with the initial value, and 0 is later raised to 1 s by
            // CO_SaveWithDelay.
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.saveDelay = delay >= 0 ? delay : SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.saveDelayDefaultSeconds;
            // The profile is updated at once; only the device save waits for the countdown.
            HandbrakeProfileManager.SetSettingsToProfileAndSave(HandbrakeProfileManager.GetGuidForDefaultProfile(CurrentHandbrake), CurrentHandbrake);
            // If a save is already counting down, only saveDelay changes. A call 30 s into a 60 s
            // wait resets the remaining time to 60 s, so the device save happens at 90 s.
            if (!IsSaving) SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.saveCoroutine = SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.StartCoroutine(SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.CO_SaveWithDelay());
        }

        /// <summary>
        /// This method adds a dummy command to the backend which will save settings as soon as the dummy is executed (backend performance is important for the dummy (nearness to backend starvation
        ///  is key), this method should not be used (if possible) when the backend does little (no background values to obtain))
        /// </summary>
        public static void SaveSettingsToCurrentHandbrakeAfterDummyCommand()
        {
            if (!CurrentHandbrakeIsValid())
                return;
            
            // Captured by the lambda below; the dummy's delegate sets it once the backend reaches
            // the dummy, which releases the wait.
            var executed = false;
            
            CurrentHandbrake.HandbrakeGeneralFunctions.AddDummyCommandToQueue(delegate { executed = true; });
            SaveSettingsToCurrentHandbrakeWithPredicate(()=>executed);
        }

        public static void SaveSettingsToCurrentHandbrakeWithPredicate(Func<bool> predicate)
        {
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.StartCoroutine(SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance.CO_SaveSettingsToCurrentHandbrakeWithPredicate(predicate));
        }
        
        private IEnumerator CO_SaveSettingsToCurrentHandbrakeWithPredicate(Func<bool> predicate)
        {
            // Checked once per frame by WaitUntil; if the dummy never runs, this coroutine keeps
            // waiting and no save is requested.
            yield return new WaitUntil(predicate);
            SaveSettingsToCurrentHandbrake();
        }

        private IEnumerator CO_SaveWithDelay()
        {
            // With no device there is no save. If a save is already running, this one exits and
            // leaves the running one to use the updated saveDelay.
            if (!CurrentHandbrakeIsValid()) yield break;
            if (IsSaving) yield break;
            IsSaving = true;

            if (saveDelay <= 0f)
            {
                saveDelay = 1f;
            }

            // The countdown uses fixed-update steps and Time.fixedDeltaTime, so it follows scaled
            // game time, unlike the realtime waits below.
            while (saveDelay > 0 && CurrentHandbrakeIsValid())
            {
                yield return new WaitForFixedUpdate();
                saveDelay -= Time.fixedDeltaTime;
            }

            // A handbrake lost during the countdown ends the save and clears IsSaving, so a later
            // request can start a new one.
            if (!CurrentHandbrakeIsValid())
            {
                IsSaving = false;
                yield break;
            }
            
            ErrorInformer.AddMessage("Saving Handbrake Settings");
            // The save command is followed by a half-second realtime pause and a firmware version
            // request before the dummy is queued.
            CurrentHandbrake.HandbrakeGeneralFunctions.SaveAllSettingsWithAction();
            yield return new WaitForSecondsRealtime(0.5f);
            bool savingToPedals = true;
            CurrentHandbrake?.HandbrakeGeneralFunctions.GetFirmwareVersionWithAction(1000);
            
            CurrentHandbrake?.analogService.AddDummyCommandToQueue(delegate { savingToPedals = false; });
            // IsSaving stays true until the device has cleared its queue, so saves requested
            // meanwhile only change saveDelay; a handbrake that went away (its queue with it) ends
            // the wait.
            yield return new WaitWhile(() => savingToPedals && CurrentHandbrakeIsValid());
            ErrorInformer.AddMessage("Handbrake Settings Saved");
            IsSaving = false;
        }

        private IEnumerator CO_ApplyProfileToCurrentHandbrake(SimSportsHandbrakeProfileXML profileXML)
        {
            if (!CurrentHandbrakeIsValid())
                yield break;

            // Signal to backend offload functions that we should not update profile guid
            profileIsApplying = true;

            CurrentHandbrake.ApplyProfile(profileXML);
            // Checked each frame until other code resets profileIsApplying; only then are the
            // settings stored to the profile.
            yield return new WaitUntil(() => profileIsApplying == false);

            HandbrakeProfileManager.SetSettingsToProfileAndSave(HandbrakeProfileManager.GetGuidForDefaultProfile(CurrentHandbrake), CurrentHandbrake);
            RTT3DCameraUtil.instance.HandleRender1Frame();
            // Re-running OnPanelEnable reloads every sub-panel from the saved settings and runs
            // the enable actions again.
            OnPanelEnable();
        }

        private static void GetHandbrakeMode()
        {
            if (!CurrentHandbrakeIsValid())
                return;
            CurrentHandbrake.HandbrakeGeneralFunctions.GetHandbrakeInputModeWithAction();
        }

        private void OnHandbrakePropertyChangedEvent(object sender, DevicePropertyEventArgs devicePropertyEventArgs)
        {
            // Analog input is kept as the latest value only; every other property is queued so
            // none is lost before Update delivers it.
            if (devicePropertyEventArgs.property == DevicePropertyEventType.AnalogInput)
            {
                // The cast relies on AnalogInput events carrying a HandbrakeInputHolder array; any
                // other value type throws here.
                _lastHandbrakeInput = (HandbrakeInputHolder[])devicePropertyEventArgs.value;
                _handbrakeInputUpdated = true;
            }
            else
            {
                _lastDeviceEventArgs.Enqueue(devicePropertyEventArgs);
                _handbrakeEventArgsUpdated = true;
            }
        }

        public PedalCalibrationRangeInfo GetHandbrakePinRangeInfo(PedalPin pin)
        {
            return mediatorHandbrakeCalibration.GetPedalCalibrationRangeInfo(pin, CurrentHandbrake);
        }

        public void OnButtonExportProfile()
        {
            // Exports a profile built from the handbrake's current settings, not the stored
            // profile.
            XMLImportExportService.ExportXml(new SimSportsHandbrakeProfileXML(CurrentHandbrake), SimDeviceType.Handbrake);
        }

        public void OnButtonImportProfile()
        {
            // Import starts only from the dialog's accept callback; cancelling does nothing here.
            DialogBoxHandler.SpawnUserAskDialog(fileBrowserImportTitleText.GetLocalizedString(), userDialogAskWarningText.GetLocalizedString(), () =>
            {
                XMLImportExportService.ImportXML(SimDeviceType.Handbrake, XmlImportExportType.Profile);
            }, userDialogAskAcceptText, userDialogAskCancelText);
        }

        private void GetSavedSettings()
        {
            foreach (var subPanelMediatorBase in _subPanelMediators)
            {
                subPanelMediatorBase.GetSavedSettings();
            }
        }
        
        /// <summary>
        /// Tracks panel visibility for the mode-polling rate; it is set even when no handbrake is
        /// connected.
        /// </summary>
        private bool panelEnabled;
        
        public void OnPanelEnable()
        {
            panelEnabled = true;
            if (!CurrentHandbrakeIsValid())
                return;
            // Saved settings load before the enable actions run, so sub-panels show profile values
            // before they subscribe to live input.
            GetSavedSettings();
            ActionUtil.RunActionList(_onPanelEnableActions);
        }

        public void OnPanelDisable()
        {
            panelEnabled = false;
            if (!CurrentHandbrakeIsValid())
                return;
            ActionUtil.RunActionList(_onPanelDisableActions);
        }

        public void OnSubPanelEnable(GameObject subPanel)
        {
            foreach (var subPanelMediator in _subPanelMediators)
            {
                // Every sub-panel whose panel object equals the shown one is enabled, not just the
                // first.
                if (subPanelMediator.subPanel.Equals(subPanel))
                {
                    subPanelMediator.OnSubPanelEnable();
                }
            }
        }

        public void OnSubPanelDisable(GameObject subPanel)
        {
        }

        public static void AddNewHandbrakeAction(Action action)
        {
            // The registration lists live on the instance, so these static helpers need the
            // singleton to exist. Adding the same action twice makes it run twice.
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._newHandbrakeActions.Add(action);
        }

        public static void AddPanelEnableAction(Action action)
        {
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onPanelEnableActions.Add(action);
        }
    
        public static void AddPanelDisableAction(Action action)
        {
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onPanelDisableActions.Add(action);
        }

        public static void AddInputHolderChangedAction(Action<HandbrakeInputHolder[]> action)
        {
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onInputHolderChangedActions.Add(action);
        }

        public static void RemoveInputHolderChangedAction(Action<HandbrakeInputHolder[]> action)
        {
            // Removes one occurrence; an action that was never added is ignored.
            if (SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onInputHolderChangedActions.Contains(action))
            {
                SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onInputHolderChangedActions.Remove(action);
            }
        }

        public static void AddDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
        {
            SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onDevicePropertyChangedActions.Add(action);
        }

        public static void RemoveDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
        {
            if (SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onDevicePropertyChangedActions.Contains(action))
            {
                SingletonMonoBehaviour<MediatorHandbrakeMaster>.Instance._onDevicePropertyChangedActions.Remove(action);
            }
        }
    }
}
