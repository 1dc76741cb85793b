/*
 * Keeps track of one active pedal device for the pedal settings UI and passes its data to the
 * sub-panel mediators and to registered callbacks. GetActivePedal adopts the first pedal reported
 * by GlobalDeviceManager, subscribes to its property events and starts a per-frame analog input
 * poll. The event handler only stores values and raises flags. Update then runs the callbacks on
 * the main loop, and device changes are handled the same way. Saving writes the settings to the
 * default profile right away and runs at most one delayed coroutine, which tells the pedal to save
 * and waits for a queued dummy command to mark the end.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Manager;
using AwesomeCharts;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using MenuHandling.DialogBoxes;
using Mediators;
using Mediators.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// The static members reach state through Instance, so they need the singleton to exist. The Add*
/// registrations made in Start's Init calls rely on this.
/// </summary>
public class MediatorPedalsMaster : SingletonMonoBehaviour<MediatorPedalsMaster>, IMasterMediator
{
	[SerializeField]
	private ContentPanelHandler _contentPanelHandler;
	[SerializeField]
	private MediatorPedalMaps mediatorPedalMaps;
	[SerializeField]
	private MediatorPedalsCalibration mediatorPedalsCalibration;
	[SerializeField]
	private MediatorShowroom mediatorShowroom;

	[SerializeField]
	private LocalizedString fileBrowserImportTitleText;
	[SerializeField]
	private LocalizedString userDialogAskCancelText;
	[SerializeField]
	private LocalizedString userDialogAskAcceptText;
	[SerializeField]
	private LocalizedString userDialogAskWarningText;
	
	[SerializeField]
	private Text pedalTitle;
	[SerializeField]
	private ModelHandlerPedals PedalsModel;

	[Header("Firmware version")]
	[SerializeField]
	private TextMeshProUGUI infoMenuFirmwareVersionText;
	[SerializeField]
	private TextMeshProUGUI infoMenuFirmwareVersionTitleText;
	[SerializeField]
	private Button infoMenuFirmwareVersionButton;

	[SerializeField]
	private LocalizedString localizedStringPedals;
	[SerializeField]
	private LocalizedString localizedStringVersion;

	[SerializeField]
	private LocalizedString updateWithArgs;
	[SerializeField]
	private LocalizedString areUpToDateWithArgs;


	/// <summary>
	/// Seconds that GetActivePedal keeps polling for a pedal before it gives up. The search starts
	/// again on the next pedal device change.
	/// </summary>
	private float getActivePedalTimeout = 5f;
	/// <summary>
	/// Guards against two GetActivePedal searches running at once; a second call ends immediately.
	/// </summary>
	private bool alreadyGettingPedal;
	/// <summary>
	/// Set by OnDeviceChangedEvent and consumed in Update, so the pedal search is always started
	/// from Update.
	/// </summary>
	private bool deviceChanged;

	/// <summary>
	/// The first pedal GlobalDeviceManager lists; null while none has been found.
	/// </summary>
	public static SimSportsPedal CurrentPedal { get; private set; }
	public static bool PedalUiActive { get; private set; }
	private List<Action> newPedalsActions = new List<Action>();
	private List<Action> onPanelEnableActions = new List<Action>();
	private List<Action> onPanelDisableActions = new List<Action>();

	private readonly List<Action<PedalInputHolder[]>> _onInputHolderChangedActions = new List<Action<PedalInputHolder[]>>();
	private readonly List<Action<DevicePropertyEventArgs>> _onDeviceArgsChangedActions = new List<Action<DevicePropertyEventArgs>>();

	/// <summary>
	/// Cleared on every pedal device change and set again when GetActivePedal adopts a pedal.
	/// </summary>
	public static bool pedalFound;
	private bool clutchConnectionCheckRunning;

	/// <summary>
	/// Default means no override; GetCurrentPedalHardwareId then falls back to the pedal's actual
	/// hardware id.
	/// </summary>
	public static SimSportsPedalHardwareId currentPedalsOverride;
	private Coroutine coroutinePedalInput;

	/// <summary>
	/// Replaced as a whole by the array carried in each analog input event; only the newest one is
	/// kept.
	/// </summary>
	private PedalInputHolder[] lastPedalInput = new PedalInputHolder[3];
	private bool pedalInputUpdated;

	/// <summary>
	/// Filled by OnPedalPropertyChangedEvent and drained by Update, so no non-input event is
	/// dropped between frames.
	/// </summary>
	private ConcurrentQueue<DevicePropertyEventArgs> lastDeviceEventArgs = new ConcurrentQueue<DevicePropertyEventArgs>();
	private bool pedalEventArgsUpdated;

	/// <summary>
	/// Used when SaveSettingsToCurrentPedal gets a negative delay.
	/// </summary>
	[SerializeField]
	private float saveDelayDefaultSeconds = 60.0f;

	/// <summary>
	/// Countdown in seconds for CO_SaveWithDelay. Each SaveSettingsToCurrentPedal call resets it
	/// while the countdown runs, so a change at 0 s and another at 50 s with the 60 s default moves
	/// the device save to about 110 s.
	/// </summary>
	public float saveDelay = 1f;
	private List<SubPanelMediatorBase> subPanelMediators = new List<SubPanelMediatorBase>();

	/// <summary>
	/// Cached yield instructions, reused by the looping coroutines so they don't allocate each
	/// iteration.
	/// </summary>
	private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
	private readonly WaitForSeconds _waitForSeconds = new WaitForSeconds(1);

	private void Start()
	{
		// A save coroutine ends with the master that ran it, so a new master starts with none.
		IsSaving = false;
		// The pedal search and the once-per-second clutch check start together. The search sees no
		// pedal until after the first end of frame.
		StartCoroutine(GetActivePedal());
		StartCoroutine(PeriodicClutchConnectionCheck());

		GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
		PedalProfileManager.profileAddedEvent += OnProfileAddedEvent;

		// List order decides the order in which sub-panels get Init, GetSavedSettings and the
		// sub-panel enable and disable calls.
		subPanelMediators.Add(mediatorPedalsCalibration);
		subPanelMediators.Add(mediatorPedalMaps);
		subPanelMediators.Add(mediatorShowroom);
		foreach (var subPanelMediatorBase in subPanelMediators)
		{
			subPanelMediatorBase.Init();
		}

		AddPanelEnableAction(UpdateShowroomState);
		AddInputHolderChangedAction(UpdatePedalTitle);
	}

	private void Update()
	{
		if (deviceChanged)
		{
			OnDeviceChanged();
		}

		// A raised input flag is kept while no pedal is set, and its callbacks run once a pedal
		// appears.
		if (CurrentPedal != null)
		{
			if (pedalInputUpdated)
			{
				pedalInputUpdated = false;
				_onInputHolderChangedActions.RunActionListWithArguments(lastPedalInput);
			}
		}

		if (pedalEventArgsUpdated)
		{
			pedalEventArgsUpdated = false;
			// Every queued event is handed, in arrival order, to every registered device-args
			// listener.
			while (lastDeviceEventArgs.TryDequeue(out var eventArgs))
			{
				_onDeviceArgsChangedActions.RunActionListWithArguments(eventArgs);
			}

			lastDeviceEventArgs.Clear();
			
			PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Pedal);
		}
	}

	/// <summary>
	/// The argument is ignored; the title is rebuilt from CurrentPedal on every input update. " +"
	/// marks a pedal with mechanical overrides.
	/// </summary>
	private void UpdatePedalTitle(PedalInputHolder[] devicePropertyEventArgs)
	{
		pedalTitle.text = CurrentPedal.GetDeviceUiName();
		if (CurrentPedal.MechOverridesContainer.PedalHasOverrides())
		{
			pedalTitle.text += " +";
		}
	}

	/// <summary>
	/// Only one device class and manufacturer combination, non-singles with the default brake
	/// variant, opens on the showroom sub-panel. Every other pedal opens on calibration.
	/// </summary>
	private void UpdateShowroomState()
	{
		if (CurrentPedal == null)
		{
			return;
		}

		SimSportsPedalIdentifier pedalIdentifier = CurrentPedal.GetPedalIdentifier();
		PedalMechOverridesContainer pedalMechLayout = CurrentPedal.ActualMechLayout;
		if (pedalIdentifier.DeviceClass == SimDeviceClass.Forte &&
		    pedalIdentifier.DeviceManufacturer == SimDeviceManufacturer.Calvelin &&
		    pedalIdentifier.IsSingles == false &&
		    pedalMechLayout.BrakeVariant == PedalBrakeVariant.Default)
		{
			_contentPanelHandler.SetStartIndex(ContentPanelType.DEVICEPEDAL,
				(int) PedalPanels.SHOWROOM, true);
		}
		else
		{
			_contentPanelHandler.SetStartIndex(ContentPanelType.DEVICEPEDAL,
				(int) PedalPanels.CALIBRATION, true);
		}
	}

	private void FixedUpdate()
	{
		// Refreshes the firmware info texts and button on every physics step.
		SetFirmwareUpdateButtonState();
	}

	public void OnPanelEnable()
	{
		// The flag is set even without a pedal, so GetPedalInput starts polling as soon as one is
		// adopted.
		PedalUiActive = true;
		if (CurrentPedal == null)
		{
			return;
		}

		// Saved settings are loaded into the sub-panels before the enable actions run.
		GetSavedSettings();
		onPanelEnableActions.RunActionList();
	}

	public void OnPanelDisable()
	{
		PedalUiActive = false;
		if (CurrentPedal == null)
		{
			return;
		}

		onPanelDisableActions.RunActionList();
	}

	public void OnSubPanelEnable(GameObject subPanel)
	{
		// Forwards the call to every mediator whose subPanel equals the given object; none match
		// if it is unknown.
		foreach (SubPanelMediatorBase subPanelMediator in subPanelMediators)
		{
			if (subPanelMediator.subPanel.Equals(subPanel))
			{
				subPanelMediator.OnSubPanelEnable();
			}
		}
	}

	public void OnSubPanelDisable(GameObject subPanel)
	{
		foreach (SubPanelMediatorBase subPanelMediator in subPanelMediators)
		{
			if (subPanelMediator.subPanel.Equals(subPanel))
			{
				subPanelMediator.OnSubPanelDisable();
			}
		}
	}

	private void OnProfileAddedEvent(object sender, SimSportsPedalProfileXML e)
	{
		if (CurrentPedal == null)
		{
			return;
		}
		
		// Profiles added while no pedal is set are not applied.
		StartCoroutine(ApplyProfileToCurrentPedals(e));
	}

	private void GetSavedSettings()
	{
		foreach (var subPanelMediatorBase in subPanelMediators)
		{
			subPanelMediatorBase.GetSavedSettings();
		}
	}

	/// <summary>
	/// Sets profileIsApplying and then waits until it becomes false again. Nothing in this class
	/// clears it, so the wait depends on code outside it. Afterwards the settings go to the default
	/// profile, one 3D frame is rendered and OnPanelEnable reloads the UI.
	/// </summary>
	private IEnumerator ApplyProfileToCurrentPedals(SimSportsPedalProfileXML profileXML)
	{
		if (CurrentPedal == null)
		{
			yield break;
		}

		profileIsApplying = true;
		CurrentPedal.ApplyProfile(profileXML);

		yield return new WaitUntil(() => profileIsApplying == false);
		PedalProfileManager.SetSettingsToProfileAndSave(PedalProfileManager.GetGuidForDefaultProfile(CurrentPedal), CurrentPedal);

		RTT3DCameraUtil.instance.HandleRender1Frame();
		OnPanelEnable();
	}

	private void SetFirmwareUpdateButtonState()
	{
		if (CurrentPedal == null)
		{
			return;
		}

		if (CurrentPedal.FirmwareVersion != null)
		{
			// The button is enabled when the firmware or the bootloader is outdated, and in every
			// debug build.
			var buttonState = CurrentPedal.FirmwareVersion.UpdateState == UpdateState.OutDated
			                  || CurrentPedal.BootloaderVersion.UpdateState == UpdateState.OutDated
			                  || Debug.isDebugBuild;

			if (buttonState)
			{
				infoMenuFirmwareVersionTitleText.text = updateWithArgs.GetLocalizedString(localizedStringPedals.GetLocalizedString());
			}
			else
			{
				infoMenuFirmwareVersionTitleText.text = areUpToDateWithArgs.GetLocalizedString(localizedStringPedals.GetLocalizedString());
			}

			infoMenuFirmwareVersionText.text = localizedStringVersion.GetLocalizedString() + CurrentPedal.FirmwareVersion.PresentableString;
			infoMenuFirmwareVersionButton.interactable = buttonState;
			// Listeners are cleared before adding, so the button keeps a single handler even
			// though this runs every fixed step.
			infoMenuFirmwareVersionButton.onClick.RemoveAllListeners();
			infoMenuFirmwareVersionButton.onClick.AddListener(UpdateFirmwareOnCurrentPedals);
		}
		else
		{
			infoMenuFirmwareVersionButton.interactable = false;
		}
	}

	/// <summary>
	/// Registration lists are never cleared, and an action added twice runs twice.
	/// </summary>
	public static void AddPanelEnableAction(Action action)
	{
		Instance.onPanelEnableActions.Add(action);
	}

	public static void AddPanelDisableAction(Action action)
	{
		Instance.onPanelDisableActions.Add(action);
	}

	public static void AddInputHolderChangedAction(Action<PedalInputHolder[]> action)
	{
		Instance._onInputHolderChangedActions.Add(action);
	}

	/// <summary>
	/// Removes one occurrence of the action, if present.
	/// </summary>
	public static void RemoveInputHolderChangedAction(Action<PedalInputHolder[]> action)
	{
		if (Instance._onInputHolderChangedActions.Contains(action))
		{
			Instance._onInputHolderChangedActions.Remove(action);
		}
	}
	
	public static void AddDeviceArgsChangedAction(Action<DevicePropertyEventArgs> action)
	{
		Instance._onDeviceArgsChangedActions.Add(action);
	}
	
	public static void RemoveDeviceArgsChangedAction(Action<DevicePropertyEventArgs> action)
	{
		if (Instance._onDeviceArgsChangedActions.Contains(action))
		{
			Instance._onDeviceArgsChangedActions.Remove(action);
		}
	}

	/// <summary>
	/// Detaches the event handler and reports the pedal as removed. CurrentPedal itself is left
	/// unchanged.
	/// </summary>
	private void UnsubscribeFromDevice()
	{
		if (CurrentPedal == null)
		{
			return;
		}
		CurrentPedal.PropertyChangedEvent -= OnPedalPropertyChangedEvent;
		GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Removed);
	}
	
	/// <summary>
	/// The timeout start is taken before the guard. With a 5 s timeout and a start at 10 s, the
	/// polling loop stops at its first check after 15 s. CurrentPedal stays null and no input loop
	/// runs until the next pedal device change.
	/// </summary>
	private IEnumerator GetActivePedal()
	{
		float timeOutStart = Time.time;
		if (alreadyGettingPedal)
		{
			yield break;
		}

		alreadyGettingPedal = true;
		yield return new WaitForEndOfFrame();
		List<SimSportsPedal> simSportsPedals = GlobalDeviceManager.GetAllDevicesOfType<SimSportsPedal>(false);

		if (simSportsPedals.Count == 0)
		{
			UnsubscribeFromDevice();
			GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Removed);
			CurrentPedal = null;
		}

		// Polls once per frame until a pedal shows up or the timeout passes.
		while (simSportsPedals.Count == 0)

		{
			simSportsPedals = GlobalDeviceManager.GetAllDevicesOfType<SimSportsPedal>(false);
			if (Time.time - getActivePedalTimeout > timeOutStart)
			{
				alreadyGettingPedal = false;
				yield break;
			}

			yield return _waitForEndOfFrame;
		}

		// The previous input loop is stopped so only one polls the adopted pedal.
		if (coroutinePedalInput != null)
		{
			StopCoroutine(coroutinePedalInput);
		}

		// Only a different pedal replacing the current one triggers the unsubscribe and removal
		// notice.
		if (CurrentPedal != null && simSportsPedals[0] != CurrentPedal)
		{
			UnsubscribeFromDevice();
		}

		CurrentPedal = simSportsPedals[0];
		// Removing before adding keeps a single subscription when the same pedal is adopted again.
		CurrentPedal.PropertyChangedEvent -= OnPedalPropertyChangedEvent;
		CurrentPedal.PropertyChangedEvent += OnPedalPropertyChangedEvent;
		alreadyGettingPedal = false;
		pedalFound = true;

		if (ActivePedalsHaveOverrides())
		{
			currentPedalsOverride = DeviceUpgradeMediator.FindPedalHardwareIdFromOverride(CurrentPedal);
		}

		// Also covers an override lookup that returns Default, which falls back to the actual
		// hardware id as well.
		if (currentPedalsOverride == SimSportsPedalHardwareId.Default)
		{
			currentPedalsOverride = CurrentPedal.MechOverridesContainer.HwIdActual;
		}

		coroutinePedalInput = StartCoroutine(GetPedalInput());
		GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Added);

		newPedalsActions.RunActionList();
		PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Pedal);

		if (DebugManager.IsDebugging)
		{
			// Sends one calibration request per PedalPin member, passing the indices 0 up to the
			// member count minus one.
			for (int _pedalPin = 0; _pedalPin < Enum.GetValues(typeof(PedalPin)).Length; _pedalPin++)
			{
				CurrentPedal.analogService.GetCalibrationsAndDeadzonesWithAction(_pedalPin);
			}

			CurrentPedal.PedalGeneralFunctionsService.GetHardwareIdWithAction();
			CurrentPedal.PedalGeneralFunctionsService.GetMechOverridesWithAction(true);
			CurrentPedal.PedalGeneralFunctionsService.GetMechLayoutWithAction(true);
			CurrentPedal.analogService.GetPeripheralConnectionState();
		}

		ErrorInformer.AddMessage("Found first pedal and overrides");
	}

	/// <summary>
	/// Requests analog inputs once per frame, only while a connected pedal exists, the pedal UI is
	/// active and the application has focus. Ends when the application quits.
	/// </summary>
	private IEnumerator GetPedalInput()
	{
		while (true)
		{
			if (ApplicationQuitManager.IsQuitting)
			{
				yield break;
			}

			if (CurrentPedal == null || CurrentPedal.connected == false || PedalUiActive == false ||
			    GraphicsOptimization.currentFocus == false)
			{
				yield return _waitForEndOfFrame;
			}
			else
			{
				CurrentPedal.analogService.GetAnalogInputsWithAction();
				yield return _waitForEndOfFrame;
			}
		}
	}

	private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
	{
		if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Pedal)
		{
			return;
		}

		// The override is reset so the next adoption computes it again; the search itself is
		// deferred to Update.
		pedalFound = false;
		currentPedalsOverride = SimSportsPedalHardwareId.Default;
		deviceChanged = true;
	}

	private void OnDeviceChanged()
	{
		deviceChanged = false;
		StartCoroutine(GetActivePedal());
	}

	public static void AddNewPedalAction(Action action)
	{
		Instance.newPedalsActions.Add(action);
	}

	public static bool ActivePedalsHaveOverrides()
	{
		return PedalsHaveOverrides(CurrentPedal);
	}

	/// <summary>
	/// A null pedal logs an error and counts as having no overrides.
	/// </summary>
	public static bool PedalsHaveOverrides(SimSportsPedal pedal)
	{
		if (pedal == null)
		{
			ErrorInformer.AddErrorMessage("Can't check if pedal has overrides since it doesn't exist.");
			return false;
		}

		return pedal.MechOverridesContainer.PedalHasOverrides();
	}

	public static bool ActivePedalIsSingles()
	{
		return PedalIsSingles(CurrentPedal);
	}

	public static bool PedalIsSingles(SimSportsPedal pedal)
	{
		return pedal.GetPedalIdentifier().IsSingles;
	}

	/// <summary>
	/// Asks the pedal for its peripheral connection state once per second. The guard keeps a second
	/// loop from starting.
	/// </summary>
	private IEnumerator PeriodicClutchConnectionCheck()
	{
		if (clutchConnectionCheckRunning)
		{
			yield break;
		}

		clutchConnectionCheckRunning = true;
		while (true)
		{
			if (CurrentPedal == null)
			{
				yield return _waitForSeconds;
				continue;
			}
			else
			{
				CurrentPedal.analogService.GetPeripheralConnectionState();
				yield return _waitForSeconds;	
			}
		}
	}

	public static SimSportsPedalHardwareId GetCurrentPedalHardwareId()
	{
		if (currentPedalsOverride != SimSportsPedalHardwareId.Default)
		{
			return currentPedalsOverride;
		}

		return CurrentPedal.MechOverridesContainer.HwIdActual;
	}

	/// <summary>
	/// Events from other senders are ignored. Analog inputs overwrite the latest value, so Update
	/// sees only the newest one, while other events are queued so each one is delivered.
	/// </summary>
	private void OnPedalPropertyChangedEvent(object sender, DevicePropertyEventArgs args)
	{
		if (sender != CurrentPedal)
		{
			return;
		}

		if (args.property == DevicePropertyEventType.AnalogInput)
		{
			lastPedalInput = (PedalInputHolder[]) args.value;
			pedalInputUpdated = true;

			if (DebugManager.IsDebugging)
			{
				PedalDebugHandler.AddEvent(args);
			}

			return;
		}

		lastDeviceEventArgs.Enqueue(args);
		if (DebugManager.IsDebugging)
		{
			PedalDebugHandler.AddEvent(args);
		}

		pedalEventArgsUpdated = true;
	}

	public void OnButtonExportProfile()
	{
		XMLImportExportService.ExportXml(new SimSportsPedalProfileXML(CurrentPedal), SimDeviceType.Pedal, true, XmlImportExportType.Profile);
	}

	public void OnButtonImportProfile()
	{
		// The import runs only after the user accepts the warning dialog.
		DialogBoxHandler.SpawnUserAskDialog(Instance.fileBrowserImportTitleText.GetLocalizedString(),
			Instance.userDialogAskWarningText.GetLocalizedString(),
			() => XMLImportExportService.ImportXML(SimDeviceType.Pedal, XmlImportExportType.Profile), Instance.userDialogAskAcceptText,
			Instance.userDialogAskCancelText);
	}

	/// <summary>
	/// Set true by ApplyProfileToCurrentPedals; setting it false lets that coroutine continue.
	/// </summary>
	public bool profileIsApplying { get; set; }

	public PedalCalibrationRangeInfo GetPedalPinRangeInfo(PedalPin pin)
	{
		return mediatorPedalsCalibration.GetPedalCalibrationRangeInfo(pin, CurrentPedal);
	}

	public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
	{
		return mediatorPedalMaps.GetLineChartEntries(pedalPin);
	}

	public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
	{
		mediatorPedalMaps.SetLineChartEntries(pedalPin, entries);
	}

	public static ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
	{
		return Instance.mediatorPedalMaps.GetPedalMapDataFromUiData(lineEntries, pedalMapDataCount);
	}

	private void UpdateFirmwareOnPedals(SimSportsPedal pedals)
	{
		if (pedals == null)
		{
			return;
		}

		SoftwareUpdateManager.UpdateDeviceFirmware(pedals);
	}

	private void UpdateFirmwareOnCurrentPedals()
	{
		UpdateFirmwareOnPedals(CurrentPedal);
	}

	/// <summary>
	/// The profile is saved on every call, but the device save runs once per countdown. A negative
	/// delay uses the default of 60 s, while 0 is raised to 1 s by CO_SaveWithDelay. While a save
	/// runs, only the countdown is reset.
	/// </summary>
	public static void SaveSettingsToCurrentPedal(float delay = -1)
	{
		Instance.saveDelay = delay >= 0 ? delay : Instance.saveDelayDefaultSeconds;
		PedalProfileManager.SetSettingsToProfileAndSave(PedalProfileManager.GetGuidForDefaultProfile(CurrentPedal), CurrentPedal);

		if (IsSaving)
		{
			return;
		}

		Instance.saveCoroutine = Instance.StartCoroutine(Instance.CO_SaveWithDelay());
	}

	/// <summary>
	/// The dummy callback fires once the pedal's command queue reaches it, so the save waits for
	/// the commands queued before it. The save then uses the default delay.
	/// </summary>
	public static void SaveSettingsToCurrentPedalAfterDummyCommand()
	{
		if (CurrentPedal == null || CurrentPedal.connected == false)
		{
			return;
		}

		bool dummy = false;
		CurrentPedal.analogService.AddDummyCommandToQueue(() =>
		{
			dummy = true;
		});

		SaveSettingsToCurrentPedalWithPredicate(() => dummy);
	}

	public static void SaveSettingsToCurrentPedalWithPredicate(Func<bool> predicate)
	{
		Instance.StartCoroutine(Instance.CO_SaveSettingsToCurrentPedalWithPredicate(predicate));
	}

	private IEnumerator CO_SaveSettingsToCurrentPedalWithPredicate(Func<bool> predicate)
	{
		yield return new WaitUntil(predicate);
		SaveSettingsToCurrentPedal();
	}
	
	public static void Move3DModelToFixedTransform()
	{
		Instance.PedalsModel.MoveToFixedTransform();
	}
	
	public static void Move3DModelToBaseTransform()
	{
		Instance.PedalsModel.MoveToBaseTransform();
	}

	public static bool GetPedalMapsToggleState()
	{
		return Instance.mediatorPedalMaps.GetPedalMapsToggleState();
	}

	/// <summary>
	/// True from the start of CO_SaveWithDelay until it ends or the pedal is lost; Start resets it.
	/// </summary>
	public static bool IsSaving { get; private set; }

	public Coroutine saveCoroutine;

	/// <summary>
	/// The countdown runs in fixed steps. A 1 s delay at a 0.02 s fixed step takes about 50 steps.
	/// Because saveDelay is reread on every step, resets made by later calls extend it.
	/// </summary>
	private IEnumerator CO_SaveWithDelay()
	{
		if (CurrentPedal == null)
		{
			yield break;
		}

		if (IsSaving)
		{
			yield break;
		}

		IsSaving = true;

		if (saveDelay <= 0)
		{
			saveDelay = 1;
		}
		while (saveDelay > 0 && CurrentPedal != null)
		{
			yield return new WaitForFixedUpdate();
			saveDelay -= Time.fixedDeltaTime;
		}

		// Losing the pedal during the countdown skips the device save and clears IsSaving.
		if (CurrentPedal == null)
		{
			IsSaving = false;
			yield break;
		}
		ErrorInformer.AddMessage("Saving Pedal Settings");
		CurrentPedal.PedalGeneralFunctionsService.SaveAllSettingsWithAction();

		// The firmware-version query and the dummy command are queued after the save. The dummy
		// callback fires once the queue has reached it, and that marks the end of the save; pedals
		// that went away (their queue with them) end it too.
		yield return new WaitForSecondsRealtime(0.5f);
		bool savingToPedals = true;
		CurrentPedal?.PedalGeneralFunctionsService.GetFirmwareVersionWithAction(1000);
		CurrentPedal?.analogService.AddDummyCommandToQueue(() => { savingToPedals = false; });

		// Also ends if CurrentPedal becomes null, so a disconnected pedal cannot leave IsSaving
		// stuck.
		yield return new WaitWhile(() => savingToPedals && CurrentPedal != null);
		ErrorInformer.AddMessage("Pedal Settings Saved");

		IsSaving = false;
	}
}
