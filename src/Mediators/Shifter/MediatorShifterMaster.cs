/*
 * Singleton Unity component that tracks the first gear shifter listed by GlobalDeviceManager,
 * relays its property events to registered callbacks, and saves or applies shifter profiles. Start
 * launches CO_GetActiveShifter, which polls every half second until a shifter exists, hooks its
 * PropertyChangedEvent and starts the input-mode polling coroutine. The event handler only stores
 * data and raises flags; Update later runs the callback lists with that data. Panel enable and
 * disable calls toggle panelEnabled, which switches mode polling between every frame and once a
 * second. The static save methods hand the current shifter to ShifterProfileManager, optionally
 * waiting on a predicate first.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.SimSportsDevices.Manager;
using Mediators.Handlers.Shifter;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.XML.Shifter;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using Action = System.Action;

namespace Mediators.Shifter
{
  public class MediatorShifterMaster : SingletonMonoBehaviour<MediatorShifterMaster>, IMasterMediator
  {
    /// <summary>
    /// Set true when a shifter is picked and false when none is listed; CO_GetActiveShifter keeps
    /// it in step with CurrentShifter.
    /// </summary>
    public static bool ShifterFound;
    
    [SerializeField] private ContentPanelHandler contentPanelHandler;
    [SerializeField] private ShifterDataHandler shifterDataHandler;
    
    /// <summary>
    /// Guard so only one CO_GetActiveShifter runs at a time; any call made while one is still
    /// polling ends at once.
    /// </summary>
    private bool _gettingActiveShifter;

    private Coroutine _coroutineShifterInput;
    private Coroutine _coroutineShifterModePeriodically;

    /// <summary>
    /// Filled by the static Add methods below and never cleared here; only the input holder and
    /// device property lists can have entries removed.
    /// </summary>
    private List<Action> _newShifterActions = new();
    private List<Action> _onPanelEnableActions = new();
    private List<Action> _onPanelDisableActions = new();
    private List<Action<ShifterInputHolder[]>> _onInputHolderChangedActions = new();
    private List<Action<DevicePropertyEventArgs>> _onDevicePropertyChangedActions = new();

    [SerializeField]
    private float saveDelayDefaultSeconds = 60;
    public float saveDelay = 1;
    public Coroutine saveCoroutine;

    public static SimSportsShifter CurrentShifter { get; private set; }
    public static bool IsSaving {get; private set;}
    
    public bool profileIsApplying {get; set;}

    /// <summary>
    /// Only the newest analog array is kept, so two input events between frames leave just the last
    /// one for Update.
    /// </summary>
    private bool _shifterInputUpdated;
    private ShifterInputHolder[] _lastShifterInput = new ShifterInputHolder[1];

    /// <summary>
    /// Non-analog events are queued rather than overwritten, so each one reaches the callbacks, in
    /// arrival order.
    /// </summary>
    private readonly ConcurrentQueue<DevicePropertyEventArgs> _lastDeviceEventArgs = new();
    private bool _shifterEventArgsUpdated;

    private List<SubPanelMediatorBase> _subPanelMediators = new();

    private void Start()
    {
      StartCoroutine(CO_GetActiveShifter());
      GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
      ShifterProfileManager.profileAddedEvent += OnProfileAddedEvent;
      // shifterDataHandler is the only sub-panel mediator added, and it must be in the list before
      // the Init loop runs.
      _subPanelMediators.Add(shifterDataHandler);
      
      foreach (var subPanelMediator in _subPanelMediators)
      {
        subPanelMediator.Init();
      }
    }

    private void OnDestroy()
    {
      // The events are static, so without unsubscribing they would keep calling handlers on this
      // destroyed instance.
      GlobalDeviceManager.DeviceChangedEvent -= OnDeviceChangedEvent;
      ShifterProfileManager.profileAddedEvent -= OnProfileAddedEvent;
    }

    private void Update()
    {
      // The flag is cleared before the callbacks run, so input stored during them is handled on
      // the next frame.
      if (CurrentShifterIsValid() && _shifterInputUpdated)
      {
        _shifterInputUpdated = false;
        ActionUtil.RunActionListWithArguments(_onInputHolderChangedActions, _lastShifterInput);
      }

      if (_shifterEventArgsUpdated)
      {
        _shifterEventArgsUpdated = false;

        while (_lastDeviceEventArgs.TryDequeue(out var devicePropertyEventArgs))
        {
          ActionUtil.RunActionListWithArguments(_onDevicePropertyChangedActions, devicePropertyEventArgs);
        }
        
        _lastDeviceEventArgs.Clear();
        
        PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.GearShifter);
      }
    }

    private static bool CurrentShifterIsValid()
    {
      var currentShifter = CurrentShifter;
      // Property pattern that is false both for null and for a shifter whose connected is false.
      return currentShifter is {connected: true};
    }

    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
    {
      if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.GearShifter) return;
      // Repeated device events cannot start parallel searches, because _gettingActiveShifter makes
      // extra runs exit at once.
      CoroutineHandler.StartCoroutineExternal(CO_GetActiveShifter());
    }

    private void OnProfileAddedEvent(object sender, SimSportsShifterProfileXML e)
    {
      if (!CurrentShifterIsValid())
      {
        return;
      }
      StartCoroutine(CO_ApplyProfileToCurrentShifter(e));
    }
    
    private IEnumerator CO_GetActiveShifter()
    {
      if (_gettingActiveShifter) yield break;
      _gettingActiveShifter = true;
      
      var shifters = GlobalDeviceManager.GetAllDevicesOfType<SimSportsShifter>(false);
      // With no shifter listed, the old one is reported removed and unhooked and the debug input
      // coroutine is stopped before polling starts.
      if (shifters.Count == 0)
      { 
        GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentShifter, DeviceChangedEventType.Removed);

        if (CurrentShifter != null) CurrentShifter.PropertyChangedEvent -= OnShifterPropertyChangedEvent;
        CurrentShifter = null;
        ShifterFound = false;

        if (_coroutineShifterInput != null)
        {
          StopCoroutine(_coroutineShifterInput);
        }
      }

      // Waits half a second between lookups and keeps _gettingActiveShifter true until a shifter
      // appears.
      while (shifters.Count == 0)
      {
        shifters = GlobalDeviceManager.GetAllDevicesOfType<SimSportsShifter>(false);
        yield return new WaitForSeconds(0.5f);
      }

      // The previous shifter is unhooked so its events stop reaching this handler; when several
      // are listed, the first one is used.
      if (CurrentShifter != null) CurrentShifter.PropertyChangedEvent -= OnShifterPropertyChangedEvent;
      CurrentShifter = shifters[0];
      ShifterFound = true;
      CurrentShifter.PropertyChangedEvent += OnShifterPropertyChangedEvent;

      // Per-frame analog polling is started only while debugging; otherwise this method starts no
      // input polling.
      if (DebugManager.IsDebugging)
      {
        _coroutineShifterInput = StartCoroutine(CO_GetShifterInput());
      }

      // Started only once; the coroutine clears this handle when the shifter disconnects, so a
      // later reconnect can start it again.
      if (_coroutineShifterModePeriodically == null)
      {
        _coroutineShifterModePeriodically = StartCoroutine(CO_GetShifterModePeriodically());
      }
      
      GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentShifter, DeviceChangedEventType.Added);
      ActionUtil.RunActionList(_newShifterActions);
      
      _gettingActiveShifter = false;
    }

    private IEnumerator CO_GetShifterInput()
    {
      while (true)
      {
        if (ApplicationQuitManager.IsQuitting)
        {
          yield break;
        }

        // Skips the frame while no connected shifter exists or the application lacks focus, then
        // checks again on the next frame.
        if (!CurrentShifterIsValid() || !GraphicsOptimization.currentFocus)
        {
          yield return null;
          continue;
        }
        
        CurrentShifter.analogService.GetAnalogInputsWithAction();
       
        yield return null; // Update every frame
      }
    }

    public static void SaveSettingsToCurrentShifter(float delay = -1f)
    {
      var instance = Instance;
      // A negative delay falls back to the serialized default: a call with -1 stores
      // saveDelayDefaultSeconds, 60 unless changed in the inspector.
      instance.saveDelay = delay >= 0 ? delay : instance.saveDelayDefaultSeconds;
      ShifterProfileManager.SetSettingsToProfileAndSave(
        ShifterProfileManager.GetGuidForDefaultProfile(CurrentShifter),
        CurrentShifter
      );
    }

    public static void SaveSettingsToCurrentShifterAfterDummyCommand()
    {
      if (!CurrentShifterIsValid()) return;
      // The predicate captures the local dummy, and the callback queued with the dummy command
      // sets it true, so the save waits until the shifter runs that command.
      var dummy = false;
      SaveSettingsToCurrentShifterWithPredicate(() => dummy);
      CurrentShifter.ShifterGeneralFunctions.AddDummyCommandToQueue(() => dummy = true);
    }

    public static void SaveSettingsToCurrentShifterWithPredicate(Func<bool> predicate)
    {
      Instance.StartCoroutine(Instance.CO_SaveSettingsToCurrentShifterWithPredicate(predicate));
    }

    private IEnumerator CO_SaveSettingsToCurrentShifterWithPredicate(Func<bool> predicate)
    {
      yield return new WaitUntil(predicate);
      SaveSettingsToCurrentShifter();
    }
    
    private IEnumerator CO_ApplyProfileToCurrentShifter(SimSportsShifterProfileXML profileXML)
    {
      if (!CurrentShifterIsValid())
      {
        yield break;
      }

      // Something else must reset profileIsApplying to false through its public setter before the
      // wait below can end.
      profileIsApplying = true;
      CurrentShifter.ApplyProfile(profileXML);
      yield return new WaitUntil(() => !profileIsApplying);
      // The applied settings are copied back into the default profile, one frame is rendered, and
      // the panel-enable refresh runs again.
      ShifterProfileManager.GetDefaultProfileForShifter(CurrentShifter).SetSettingsFromShifter(CurrentShifter);
      RTT3DCameraUtil.instance.HandleRender1Frame();
      OnPanelEnable();
    }

    readonly WaitForSecondsRealtime waitForSecondsShifterMode = new(1f);

    private IEnumerator CO_GetShifterModePeriodically()
    {
      while (CurrentShifterIsValid())
      {
        GetShifterMode();
        // While the panel is enabled and the window has focus, the mode is read every frame;
        // otherwise it is read once per real-time second. The loop ends once the shifter
        // disconnects.
        yield return panelEnabled && GraphicsOptimization.currentFocus ? null : waitForSecondsShifterMode;
      }

      _coroutineShifterModePeriodically = null;
    }

    private void GetShifterMode()
    {
      CurrentShifter?.ShifterGeneralFunctions.GetShifterInputModeWithAction();
    }

    private void OnShifterPropertyChangedEvent(object sender, DevicePropertyEventArgs devicePropertyEventArgs)
    {
      if (devicePropertyEventArgs.property == DevicePropertyEventType.AnalogInput)
      {
        // AnalogInput events must carry a ShifterInputHolder[] value, or this cast throws
        // InvalidCastException.
        _lastShifterInput = (ShifterInputHolder[])devicePropertyEventArgs.value;
        _shifterInputUpdated = true;
        return;
      }

      _lastDeviceEventArgs.Enqueue(devicePropertyEventArgs);
      _shifterEventArgsUpdated = true;
    }

    private void GetSavedSettings()
    {
      foreach (var subPanelMediator in _subPanelMediators)
      {
        subPanelMediator.GetSavedSettings();
      }
    }

    /// <summary>
    /// Read by CO_GetShifterModePeriodically to choose its polling rate.
    /// </summary>
    private bool panelEnabled;

    public void OnPanelEnable()
    {
      // Set before the shifter check, so the polling rate follows the panel state even while no
      // shifter is connected.
      panelEnabled = true;
      
      if (!CurrentShifterIsValid())
      {
        return;
      }

      GetSavedSettings();
      ActionUtil.RunActionList(_onPanelEnableActions);
    }

    public void OnPanelDisable()
    {
      panelEnabled = false;
      
      if (!CurrentShifterIsValid()) return;
      ActionUtil.RunActionList(_onPanelDisableActions);
    }

    public void OnSubPanelEnable(GameObject subPanel)
    {
      foreach (var subPanelMediator in _subPanelMediators)
      {
        // Every sub-panel mediator whose subPanel matches is notified, not just the first one.
        if (subPanelMediator.subPanel.Equals(subPanel))
        {
          subPanelMediator.OnSubPanelEnable();
        }
      }
    }

    public void OnSubPanelDisable(GameObject subPanel)
    {
      
    }

    public static void AddNewShifterAction(Action action)
    {
      Instance._newShifterActions.Add(action);
    }

    public static void AddPanelEnableAction(Action action)
    {
      Instance._onPanelEnableActions.Add(action);
    }

    public static void AddPanelDisableAction(Action action)
    {
      Instance._onPanelDisableActions.Add(action);
    }

    public static void AddInputHolderChangedAction(Action<ShifterInputHolder[]> action)
    {
      Instance._onInputHolderChangedActions.Add(action);
    }

    public static void RemoveInputHolderChangedAction(Action<ShifterInputHolder[]> action)
    {
      // List.Remove drops only the first match, so an action added twice needs two removals.
      if (Instance._onInputHolderChangedActions.Contains(action))
      {
        Instance._onInputHolderChangedActions.Remove(action);
      }
    }

    public static void AddDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
    {
      Instance._onDevicePropertyChangedActions.Add(action);
    }
    
    public static void RemoveDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
    {
      if (Instance._onDevicePropertyChangedActions.Contains(action))
      {
        Instance._onDevicePropertyChangedActions.Remove(action);
      }
    }
  }
}
