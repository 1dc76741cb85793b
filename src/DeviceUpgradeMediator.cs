using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using QuavaVex;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Color = System.Drawing.Color;
using SimSportsWheelbase = Assets.Race_Hub_Scripts.SimSportsDevices.SimSportsWheelbase;
using SimSportsPedal = QuavaVex.SimSportsDevices.Devices.Pedals.SimSportsPedal;
using Manager = QuavaVex.SimSportsDevices.Manager;
using SimDeviceClass = QuavaVex.SimSportsDevices.SimDeviceClass;
using SimDeviceType = QuavaVex.SimSportsDevices.SimDeviceType;
using WheelbaseHardwareType = Assets.Race_Hub_Scripts.SimSportsDevices.WheelbaseHardwareType;

/// <summary>
/// Mediator for device upgrades. This is responsible for communicating the selected upgrade onwards to the connected
/// pedals or wheelbase.
/// </summary>
public class DeviceUpgradeMediator : SingletonMonoBehaviour<DeviceUpgradeMediator>
{
	[SerializeField]
	public GameObject menuButton;
	[SerializeField]
	public GameObject contentPanel;
	[SerializeField]
	private Transform contentHolder;
	[SerializeField]
	private Button generalPanelButton;
	[SerializeField]
	private GameObject settingExplainerPrefab;
	[SerializeField]
	private LocalizedString upgradeErrorTitle;
	[SerializeField]
	private LocalizedString upgradeError;
	[SerializeField]
	private LocalizedString upgradeNotificationSuccess;
	[SerializeField]
	private LocalizedString upgradeNotificationSuccessRevert;
	[SerializeField]
	public LocalizedString noUpgradeString;
	[SerializeField] 
	private DeviceUpgradeUIHandler<SimSportsPedalHardwareId> upgradablePedals;
	[SerializeField] 
	private DeviceUpgradeUIHandler<WheelbaseHardwareType> upgradableWheelbases;
	[SerializeField] 
	private DeviceUpgradeUIHandler<SimDeviceClass> upgradableSteeringWheels;
	[SerializeField] 
	private PedalUpgradeOverride upgradeOverridesPedalDefault;
	[SerializeField]
	private List<PedalUpgradeOverride> upgradeOverridesPedal;
	[SerializeField] 
	private List<WheelbaseUpgradeOverride> upgradeOverridesWheelbase;
	[SerializeField] 
	private List<SerializableKeyValuePair<WheelbaseHardwareType, float>> upgradedSlewRateValues;

	private bool deviceIDSet = false;
	private Dictionary<SimDeviceType, SettingExplainerHandler> settingExplainers = new Dictionary<SimDeviceType, SettingExplainerHandler>();
	private ConcurrentDictionary<SimDeviceType, int> upgradableDeviceIds = new ConcurrentDictionary<SimDeviceType, int>();
	private ConcurrentQueue<DeviceChangedEventArgs> deviceChangedArgs = new ConcurrentQueue<DeviceChangedEventArgs>();

	private string upgradedDeviceSerial = string.Empty;
	private SimSportsPedalHardwareId upgradedPedalExpectedClass;
	private WheelbaseHardwareType upgradedWheelbaseExpectedClass;
	private bool startDone = false;

	/// <summary>
	/// The handler is attached in the constructor, before Awake, so device change events are not
	/// missed while the scene loads.
	/// </summary>
	private DeviceUpgradeMediator()
	{
		Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
	}

	private void Awake()
	{
		SetUpgradeMenuState(false);
	}

	private void Start()
	{
		SetupUI();

		SetupDeviceUpgradeActions();

		startDone = true;
	}

	private void Update()
	{
		// Drains every queued event each frame; a failed dequeue ends the loop for this frame.
		while (!deviceChangedArgs.IsEmpty)
		{
			if (!deviceChangedArgs.TryDequeue(out var args)) break;
			NewDeviceConnected(args);
		}
	}

	private void SetupUI()
	{
		// Destroys any dropdowns still present; the dictionary keeps its entries.
		foreach (var pair in settingExplainers)
		{
			Destroy(pair.Value.gameObject);
		}
		
		settingExplainers.TrimExcess();
	}

	private void SetupUIForDevice<T>(SimDeviceType simDeviceType, DeviceUpgradeUIHandler<T> uiHandler)
	{
		// Device types with no upgrade restrictions get no dropdown at all.
		if (uiHandler.GetUpgradeRestrictionsCount() == 0) return;
		SettingExplainerHandler settingExplainer = Instantiate(settingExplainerPrefab, contentHolder).GetComponent<SettingExplainerHandler>();
		// Indexing overwrites any earlier entry for this device type.
		settingExplainers[simDeviceType] = settingExplainer;
		settingExplainer.SettingExplainerInputType = SettingExplainerInputType.DROPDOWN;

		settingExplainer.SetLocalizedStrings(uiHandler.upgradeDescriptionTitle, uiHandler.upgradeDescription);
		// Placing it first keeps upgrade dropdowns above other content in the holder.
		settingExplainer.transform.SetAsFirstSibling();
		uiHandler.SetDropdown(settingExplainer.dropdownObject.GetComponent<DropDownMenuHandler>());
	}

	private void SetupDeviceUpgradeActions()
	{
		upgradablePedals.AddDeviceUpgradeAction((deviceEnumUpgrade) => UpgradeDevice(upgradablePedals.GetDeviceType(), deviceEnumUpgrade));
		upgradableWheelbases.AddDeviceUpgradeAction((deviceEnumUpgrade) => UpgradeDevice(upgradableWheelbases.GetDeviceType(), deviceEnumUpgrade));
		upgradableSteeringWheels.AddDeviceUpgradeAction((deviceEnumUpgrade) => UpgradeDevice(upgradableSteeringWheels.GetDeviceType(), deviceEnumUpgrade));
	}

	private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
	{
		// Device events can come from a thread other than the main thread; they are queued here
		// and handled in Update, where Unity objects may be touched.
		deviceChangedArgs.Enqueue(deviceChangedEventArgs);
	}

	private void NewDeviceConnected(DeviceChangedEventArgs deviceChangedEventArgs)
	{
		SimDeviceType simDeviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;
		
		if (deviceChangedEventArgs.eventType.Equals(DeviceChangedEventType.Added))
		{
			// The serial is recorded only when an upgrade command is sent, so a reconnect with
			// that serial is treated as the result of the upgrade.
			if (SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedDeviceSerial == deviceChangedEventArgs.serialNumber)
			{
				//Someone was upgrading this device and the device was added - is this the device indicated by the uprade?
				CheckForUpgradedDeviceSuccess(deviceChangedEventArgs);
			}

			switch (simDeviceType)
			{
				case SimDeviceType.Wheelbase:
					SetupUIForDevice(SimDeviceType.Wheelbase, upgradableWheelbases);
					StartCoroutine(upgradableWheelbases.UpdateUI());
					upgradableDeviceIds[SimDeviceType.Wheelbase] = deviceChangedEventArgs.deviceId;
					deviceIDSet = true;
					break;
				case SimDeviceType.Pedal:
					SetupUIForDevice(SimDeviceType.Pedal, upgradablePedals);
					StartCoroutine(upgradablePedals.UpdateUI());
					upgradableDeviceIds[SimDeviceType.Pedal] = deviceChangedEventArgs.deviceId;
					deviceIDSet = true;
					break;
			}
		}
		else if (deviceChangedEventArgs.eventType.Equals(DeviceChangedEventType.Removed))
		{
			switch (simDeviceType)
			{
				case SimDeviceType.Wheelbase:
					RemoveUpgradeDropdown(SimDeviceType.Wheelbase);
					break;
				case SimDeviceType.Pedal:
					RemoveUpgradeDropdown(SimDeviceType.Pedal);
					break;
			}

			// The flag is cleared only once neither pedals nor wheelbase hold an entry, so
			// removing one device keeps the menu while the other is still connected.
			if (upgradableDeviceIds.Count == 0)
			{
				deviceIDSet = false;
			}
		}

		// Runs after every event, so the upgrade menu is hidden and the panel closed whenever no
		// upgradable device ID is held.
		if (!deviceIDSet)
		{
			SetUpgradeMenuState(false);
			DefocusUpgradePanel();
		}
	}

	/// <summary>
	/// Check if the newly connected device is in an upgraded state.
	/// </summary>
	/// <param name="deviceChangedEventArgs"></param>
	private void CheckForUpgradedDeviceSuccess(DeviceChangedEventArgs deviceChangedEventArgs)
	{
		SimDeviceType simDeviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;
		switch (simDeviceType)
		{
			case SimDeviceType.Wheelbase:
				CheckForUpgradedWheelbaseSuccess(deviceChangedEventArgs);
				break;
			case SimDeviceType.Pedal:
				CheckForUpgradedPedalsSuccess(deviceChangedEventArgs);
				break;
		}
	}

	private void CheckForUpgradedWheelbaseSuccess(DeviceChangedEventArgs deviceChangedEventArgs)
	{
		SimSportsWheelbase wheelbase = (SimSportsWheelbase) Manager.GlobalDeviceManager.ConnectedSimSportsDevices[deviceChangedEventArgs.deviceId];
		if (wheelbase == null) return;
		if (!wheelbase.GetWheelbaseHardwareType(true).Equals(upgradedWheelbaseExpectedClass))
		{
			upgradeNotificationSuccess.Arguments = new List<object> { deviceChangedEventArgs.deviceName, DeviceNameHandler.GetWheelbaseName(upgradedWheelbaseExpectedClass) };
			DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccess.GetLocalizedString());
		}
		else
		{
			upgradeNotificationSuccessRevert.Arguments = new List<object> { deviceChangedEventArgs.deviceName };
			DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccessRevert.GetLocalizedString());
		}
		// The pending serial and expected class are cleared after the check, so a later reconnect
		// of the same device gives no second notice.
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedDeviceSerial = string.Empty;
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedWheelbaseExpectedClass = WheelbaseHardwareType.None;
	}

	private void CheckForUpgradedPedalsSuccess(DeviceChangedEventArgs deviceChangedEventArgs)
	{
		SimSportsPedal pedal = (SimSportsPedal) Manager.GlobalDeviceManager.ConnectedSimSportsDevices[deviceChangedEventArgs.deviceId];
		if (pedal == null) return;
		SimSportsPedalHardwareId fetchedUpgrade = FindPedalHardwareIdFromOverride(pedal);
		// Matching the expected class means the upgrade took; reporting Default means a revert;
		// anything else shows the error dialog.
		if (fetchedUpgrade.Equals(SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedPedalExpectedClass))
		{
			//If the pedal reports the as the one set by the upgrade, then we have succeeded in the upgrade. Notify of that accordingly.
			upgradeNotificationSuccess.Arguments = new List<object> { deviceChangedEventArgs.deviceName, DeviceNameHandler.GetPedalClassName(fetchedUpgrade) };
			DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccess.GetLocalizedString());
		} 
		else if (fetchedUpgrade == SimSportsPedalHardwareId.Default)
		{
			//The pedal reports the default hardware ID, so it has been reverted.
			upgradeNotificationSuccessRevert.Arguments = new List<object> { deviceChangedEventArgs.deviceName };
			DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccessRevert.GetLocalizedString());
		}
		else
		{
			SpawnUpgradeErrorDialog(4);
		}

		// Cleared in every branch, including the error branch, so a failed upgrade is reported
		// once.
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedDeviceSerial = string.Empty;
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedPedalExpectedClass = SimSportsPedalHardwareId.Default;
	}

	/// <summary>
	/// This function is tied to the UI and is triggered when the device upgrade drop down has a value selected
	/// </summary>
	/// <param name="deviceType"></param>
	/// <param name="deviceEnumUpgrade"></param>
	/// <typeparam name="T"></typeparam>
	private void UpgradeDevice<T>(SimDeviceType deviceType, T deviceEnumUpgrade)
	{
		//The dropdown has been triggered, so pull the menu back and defocus. 
		DefocusUpgradePanel();
		switch (deviceType)
		{
			case SimDeviceType.Wheelbase:
				UpgradeDeviceWheelbase((WheelbaseHardwareType) (object) deviceEnumUpgrade);
				upgradedWheelbaseExpectedClass = (WheelbaseHardwareType) (object) deviceEnumUpgrade;
				break;

			case SimDeviceType.Pedal:
				UpgradeDevicePedals((SimSportsPedalHardwareId) (object) deviceEnumUpgrade);
				upgradedPedalExpectedClass = (SimSportsPedalHardwareId) (object) deviceEnumUpgrade;
				break;
			default:
				ErrorInformer.AddErrorMessage($"{nameof(DeviceUpgradeMediator)} - Can't upgrade device as this hasn't been implemented for the current device type.");
				break;
		}
	}

	private void UpgradeDeviceWheelbase(WheelbaseHardwareType deviceEnumUpgrade)
	{
		var wheelbases = Manager.GlobalDeviceManager.GetAllDevicesOfType<SimSportsWheelbase>(false);
		// Only the first wheelbase found is upgraded.
		if (wheelbases.Count == 0 || wheelbases[0] == null)
		{
			//We don't have the wheelbase in our list so we can't fetch it because it's disconnected.
			ErrorInformer.AddErrorWithTrace("Wheelbase upgrade flow failed. No wheelbase instance found. Rebuilding UI. Code 1");
			SpawnUpgradeErrorDialog(1);
			return;
		}

		SimSportsWheelbase wheelbase = wheelbases[0];

		ErrorInformer.AddMessage("Upgrading " + wheelbase.GetDeviceUiName() + " To " + deviceEnumUpgrade.ToString());

		WheelbaseUpgradeOverride wheelbaseUpgradeOverride = new WheelbaseUpgradeOverride();

		bool foundOverride = false;
		foreach (WheelbaseUpgradeOverride wheelbaseUpgrade in upgradeOverridesWheelbase)
		{
			if (wheelbaseUpgrade.deviceEnum.Equals(deviceEnumUpgrade))
			{
				wheelbaseUpgradeOverride = wheelbaseUpgrade;
				foundOverride = true;
				break;
			}
		}

		//No override found! We can't continue.
		if (!foundOverride)
		{
			ErrorInformer.AddErrorWithTrace("Wheelbase upgrade flow failed. No Wheelbase override found based on WheelbaseHardwareType. Rebuilding UI. Code 2");
			SpawnUpgradeErrorDialog(2);
			return;
		}

		// The serial is stored only once an override is found, so a failed lookup leaves no
		// pending upgrade.
		upgradedDeviceSerial = wheelbase.SerialNumber;

		SetWheelbaseTorqueValues(wheelbase, wheelbaseUpgradeOverride);
	}

	private void SetWheelbaseTorqueValues(SimSportsWheelbase wheelbase, WheelbaseUpgradeOverride overrides)
	{
		StartCoroutine(CO_ChangeWheelbaseTorqueLimits(wheelbase, overrides));
	}
	
	/// <summary>
	/// This function changes the actual torque values on the Wheelbase
	/// First, it will put the wheelbase into test mode, then overwrite the torque limits and the maximum output power
	/// and restart the drive. Gives up if the wheelbase doesn't report test mode in time.
	/// </summary>
	private IEnumerator CO_ChangeWheelbaseTorqueLimits(SimSportsWheelbase wheelbase, WheelbaseUpgradeOverride overrides)
	{
		// The dummy command runs its callback only once the commands queued ahead of it have been
		// handled, so waiting on the flag means the test mode command has gone out.
		wheelbase.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.goto_test_mode);
		bool dummy = false;
		wheelbase.CommunicationService.AddDummyCommandToQueue(() => { dummy = true; });

		yield return new WaitUntil(() => dummy);
		// The wheelbase gets a short pause after the queue drains before its status is requested,
		// so the report is taken after it has acted on the test mode command.
		yield return new WaitForSeconds(0.2f);
		wheelbase.CommunicationService.RequestStatusUpdateWithAction();
		Stopwatch watch = new Stopwatch();
		watch.Start();
		// The wheelbase gets 300 ms to report test mode after the status request; without it the
		// coroutine stops and no register is written and no restart is sent.
		yield return new WaitUntil(() => wheelbase.systemStatus == WheelbaseSystemStatus.test_mode || watch.ElapsedMilliseconds >= 300);
		if (watch.ElapsedMilliseconds >= 300)
		{
			watch.Stop();
			upgradedDeviceSerial = string.Empty;
			upgradedWheelbaseExpectedClass = WheelbaseHardwareType.None;
			ErrorInformer.AddErrorWithTrace("Wheelbase upgrade flow failed. Wheelbase did not enter test mode. Code 3");
			SpawnUpgradeErrorDialog(3);
			yield break;
		}

		wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_TORQUELIMIT_CONT, overrides.torquelimit_cont);
		wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_TORQUELIMIT_PEAK, overrides.torquelimit_peak);
		wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_MAX_OUTPUT_POWER, overrides.max_output_power);
		// Writing 1 to the system control register comes after the three limit registers, so it
		// follows the new values in the same queue.
		wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_SYSTEM_CONTROL, 1);
		// The flag is reset and a fresh dummy queued so this wait covers the register writes, not
		// the earlier test mode command.
		dummy = false;
		wheelbase.CommunicationService.AddDummyCommandToQueue(() => { dummy = true; });

		yield return new WaitUntil(() => dummy);
		// The restart is sent only after the queued register writes have been processed and a
		// further pause, so the drive restarts with the new values in place.
		yield return new WaitForSeconds(0.3f);
		wheelbase.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.restart_drive);
	}

	private void UpgradeDevicePedals(SimSportsPedalHardwareId deviceEnumUpgrade)
	{
		var pedals = Manager.GlobalDeviceManager.GetAllDevicesOfType<SimSportsPedal>(false);
		// Only the first pedal found is upgraded.
		if (pedals.Count == 0 || pedals[0] == null)
		{
			//We don't have the pedals in our list so we can't fetch it because it's disconnected.
			ErrorInformer.AddErrorWithTrace("Pedal upgrade flow failed. No pedal instance found. Rebuilding UI. Code 1");
			SpawnUpgradeErrorDialog(1);
			return;
		}

		SimSportsPedal pedal = pedals[0];
		ErrorInformer.AddMessage("Upgrading " + pedal.GetDeviceUiName() + " To " + deviceEnumUpgrade.ToString());

		PedalUpgradeOverride pedalUpgradeOverride = new PedalUpgradeOverride();
		bool foundOverride = false;
		
		//If we're upgrading to the idential hardware ID that we're already at, it will most likely /not/ be listed in the override list because it's already fetched.
		//We can overwrite the upgrade value to reference our override list normally.
		if (deviceEnumUpgrade.Equals(pedal.MechOverridesContainer.HwIdActual))
		{
			deviceEnumUpgrade = SimSportsPedalHardwareId.Default;
		}
		
		foreach (PedalUpgradeOverride pedalUpgrade in upgradeOverridesPedal)
		{
			if (pedalUpgrade.deviceEnum.Equals(deviceEnumUpgrade))
			{
				//If we are defaulting from an actual hardware id we have to manually use the pedal override in the override list so that we get correct values.
				if (pedal.MechOverridesContainer.HwIdActual.Equals(pedalUpgrade.deviceEnum))
				{
					pedalUpgradeOverride = upgradeOverridesPedalDefault;
				}
				// We're upgrading to a new class so just set the normal fetched upgrade.
				else
				{
					pedalUpgradeOverride = pedalUpgrade;
				}

				foundOverride = true;
				break;
			}
		}

		//No override found! We can't continue.
		if (!foundOverride)
		{
			ErrorInformer.AddErrorWithTrace("Pedal upgrade flow failed. No pedal override found based on PedalHardwareId. Rebuilding UI. Code 2");
			SpawnUpgradeErrorDialog(2);
			return;
		}
		
		// The serial is stored just before the overrides are sent, so the reconnect after the
		// reboot is matched to this upgrade.
		upgradedDeviceSerial = pedal.SerialNumber;
		PedalMechOverride(pedal, pedalUpgradeOverride);
		
		ErrorInformer.AddMessage("Pedal upgrade flow completed.");
	}

	/// <summary>
	/// This function sets the mech override flags on the pedals
	/// </summary>
	/// <param name="pedal"></param>
	/// <param name="overrides"></param>
	/// <param name="reboot"></param>
	private void PedalMechOverride(SimSportsPedal pedal, PedalUpgradeOverride overrides, bool reboot = true)
	{
		// A LaPrima pedal whose current LED layout is undefined or none gets a solid colour set
		// before a full layout override is applied, so the LEDs are not left dark after the
		// reboot.
		if (pedal.GetPedalIdentifier().DeviceClass == SimDeviceClass.LaPrima)
		{
			PedalLedLayoutType currentLedLayout = pedal.MechOverridesContainer.LedLayout;
			if (currentLedLayout == PedalLedLayoutType.LedLayoutUndefined || currentLedLayout == PedalLedLayoutType.LedLayoutNone)
			{
				if (overrides.LedLayoutType == PedalLedLayoutType.LedLayoutFull)
				{
					Color color = ConverterUtil.ConvertUnityColorToSystemColor(ColorUnityColorToLEDConversionUtil.GetLEDColor(ConverterUtil.ConvertSystemColorToUnityColor(pedal.DefaultSolidColor)));

					pedal.LedService.SetRGB(
						color, 
						true, 
						false);
					pedal.RGB = color;
				}
			}
		}

		pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.PedalBrakeTypeOverride, (byte)overrides.brakeType);
		pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.PedalBrakeVariantOverride, (byte)overrides.brakeVariant);
		pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.LedLayoutOverride, (byte)overrides.LedLayoutType);
		// The last mech override passes true, unlike the three before it.
		pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.AbsCapableOverride, Convert.ToByte(overrides.absCapable), true);

		// LEDs are turned black for a no-LED layout, and on LaPrima also for an undefined layout.
		if (overrides.LedLayoutType == PedalLedLayoutType.LedLayoutNone || (overrides.LedLayoutType == PedalLedLayoutType.LedLayoutUndefined && pedal.GetPedalIdentifier().DeviceClass == SimDeviceClass.LaPrima))
		{
			pedal.LedService.SetRGB(Color.Black, true, false);
			pedal.RGB = Color.Black;
		}

		// Settings are saved before the reboot request so the overrides survive the restart.
		pedal.PedalGeneralFunctionsService.SaveAllSettingsWithAction();
		// With reboot false, used by the nearest-match path, the settings are saved but the device
		// does not restart.
		pedal.PedalGeneralFunctionsService.RebootDeviceWithAction(reboot);
	}
	
	/// <summary>
	/// Loops the pedal overrides and finds a DeviceClass that matches what <paramref name="pedal"/> is currently reporting.
	/// </summary>
	/// <param name="pedal">The device to check</param>
	/// <returns>The class of the first override that matches the general information, otherwise the device's own class</returns>
	public static SimDeviceClass FindPedalClassFromOverride(SimSportsPedal pedal)
	{
		foreach (PedalUpgradeOverride upgrade in SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal)
		{
			// Same five-property match as the hardware ID lookup, but returns the class; with no
			// exact match it falls back to the device's own class with no nearest-match search.
			if (upgrade.DeviceClass != SimDeviceClass.None
			    && pedal.MechOverridesContainer.AbsCapable == upgrade.absCapable
			    && pedal.MechOverridesContainer.LedLayout == upgrade.LedLayoutType
			    && pedal.MechOverridesContainer.BrakeType == upgrade.brakeType
			    && pedal.MechOverridesContainer.BrakeVariant == upgrade.brakeVariant
			    && pedal.MechLayout.IsSingles == upgrade.isSingles)
			{
				return upgrade.DeviceClass;
			}
		}
		
		return pedal.GetDeviceIdentifier().DeviceClass;
	}

	/// <summary>
	/// Loops the pedal overrides and finds a hardware ID that matches what <paramref name="pedal"/> is currently reporting.
	/// </summary>
	/// <param name="pedal">The device to check</param>
	/// <returns>The first device found that matches the general information, otherwise the nearest hardware ID.</returns>
	public static SimSportsPedalHardwareId FindPedalHardwareIdFromOverride(SimSportsPedal pedal)
	{
		// A pedal that upgrades itself reports its own hardware ID and skips the override
		// matching.
		if (pedal.SelfUpgradable)
			return pedal.GetUpgradeHardwareId();

		foreach (PedalUpgradeOverride upgrade in SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal)
		{
			// Entries with class None never match, so they can only be picked by an exact hardware
			// ID lookup in the upgrade flow.
			if (upgrade.DeviceClass != SimDeviceClass.None
			    && pedal.MechOverridesContainer.AbsCapable == upgrade.absCapable
			    && pedal.MechOverridesContainer.LedLayout == upgrade.LedLayoutType
			    && pedal.MechOverridesContainer.BrakeType == upgrade.brakeType
			    && pedal.MechOverridesContainer.BrakeVariant == upgrade.brakeVariant
			    && pedal.MechLayout.IsSingles == upgrade.isSingles)
			{
				return upgrade.deviceEnum;
			}
		}
		
		return FindNearestHardwareIdFromOverride(pedal);
	}
	
	/// <summary>
	/// Loops the pedal overrides to find the nearest hardware id
	/// </summary>
	/// <param name="pedal">The device to check</param>
	/// <returns>The best matching override's hardware ID, which is then applied to the pedal, if more than three properties match; otherwise the actual hardware ID.</returns>
	public static SimSportsPedalHardwareId FindNearestHardwareIdFromOverride(SimSportsPedal pedal)
	{
		int maxMatchScore = 0;
		PedalUpgradeOverride closestPedal = null;
		
		foreach (PedalUpgradeOverride upgrade in SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal)
		{
			if (upgrade.DeviceClass != SimDeviceClass.None)
			{
				int matchScore = 0;
				matchScore += pedal.MechOverridesContainer.AbsCapable == upgrade.absCapable ? 1 : 0;
				matchScore += pedal.MechOverridesContainer.LedLayout == upgrade.LedLayoutType ? 1 : 0;
				matchScore += pedal.MechOverridesContainer.BrakeType == upgrade.brakeType ? 1 : 0;
				matchScore += pedal.MechOverridesContainer.BrakeVariant == upgrade.brakeVariant ? 1 : 0;
				matchScore += pedal.MechLayout.IsSingles == upgrade.isSingles ? 1 : 0;

				// The strict comparison keeps the first override in list order when several reach
				// the same score.
				if (matchScore > maxMatchScore)
				{
					closestPedal = upgrade;
					maxMatchScore = matchScore;
				}
			}
		}

		// More than three of the five properties must match, so a pedal has to differ from an
		// override in at most one property to be mapped onto it.
		if (closestPedal != null && maxMatchScore > 3)
		{
			// A near match is written back to the pedal with no reboot, so it then reports the
			// override values exactly.
			SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.PedalMechOverride(pedal, closestPedal, false);
			return closestPedal.deviceEnum;
		}
		
		return pedal.MechOverridesContainer.HwIdActual;
	}

	/// <summary>
	/// Finds the active pedal and calls <see cref="FindPedalClassFromOverride"/>
	/// </summary>
	public static SimDeviceClass FindActivePedalClassFromOverride()
	{
		return FindPedalClassFromOverride(MediatorPedalsMaster.CurrentPedal);
	}

	/// <summary>
	/// Gets the complete upgrade list that contains a KeyValuePair of types
	/// starting with <see cref="WheelbaseHardwareType"/> and ending with <see cref="float"/>
	///
	/// Gets the upgradedSlewRateValues
	/// </summary>
	public static List<SerializableKeyValuePair<WheelbaseHardwareType, float>> GetUpgradeList()
	{
		return SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedSlewRateValues;
	}

	/// <summary>
	/// Sets the menu state for the upgrade panel
	/// </summary>
	/// <param name="state"></param>
	public static void SetUpgradeMenuState(bool state)
	{
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.menuButton.SetActive(state);
	}

	/// <summary>
	/// If the panel has focus, defocuses it
	/// </summary>
	public static void DefocusUpgradePanel()
	{
		// Nothing is done when the panel is not shown in the hierarchy, so other open panels are
		// left alone.
		if (!SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.contentPanel.activeInHierarchy)
			return;

		SingletonMonoBehaviour<ContentPanelHandler>.Instance.PanelDeactivateAll();
	}

	/// <summary>
	/// Spawns an upgrade error dialog box.
	/// </summary>
	/// <param name="errorCode"> Error code to use for variable</param>
	public static void SpawnUpgradeErrorDialog(int errorCode)
	{
		// The argument list is rebuilt each call so earlier error codes do not pile up.
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeError.Arguments = new List<object>();
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeError.Arguments.Add(errorCode.ToString());
		DialogBoxHandler.SpawnConfirmationDialog(
			SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeErrorTitle,
			SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeError);
	}
	
	/// <summary>
	/// Gets the actual device enum for a <see cref="SimDeviceType"/>
	/// </summary>
	/// <param name="deviceType"></param>
	/// <typeparam name="T"></typeparam>
	public static T GetActualDeviceEnum<T>(SimDeviceType deviceType)
	{
		switch (deviceType)
		{
			case SimDeviceType.Wheelbase:
				// Passing true asks the wheelbase for its original hardware type, not the
				// overridden one.
				WheelbaseHardwareType type1 = GetWheelbaseHardwareType(true);
				return (T)(object)type1;

			case SimDeviceType.Pedal:
				return (T)(object)MediatorPedalsMaster.CurrentPedal.MechOverridesContainer.HwIdActual;
		}

		// Device types other than wheelbase and pedal return the default value of T.
		return default;
	}
	
	/// <summary>
	/// Get the overriden device enum by device type
	/// </summary>
	/// <param name="deviceType"></param>
	/// <typeparam name="T"></typeparam>
	public static T GetOverrideDeviceEnum<T>(SimDeviceType deviceType)
	{
		switch (deviceType)
		{
			case SimDeviceType.Wheelbase:
				WheelbaseHardwareType type1 = GetWheelbaseHardwareType();
				return (T)(object)type1;

			case SimDeviceType.Pedal:
				return (T)(object)FindPedalHardwareIdFromOverride(MediatorPedalsMaster.CurrentPedal);
		}

		return default;
	}
	
	/// <summary>
	/// Gets the hardware type for the current wheelbase
	/// </summary>
	/// <param name="originalType"></param>
	/// <returns></returns>
	public static WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
	{
		SimSportsWheelbase wheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();
		// With no current wheelbase this returns None.
		if (wheelbase == null) return WheelbaseHardwareType.None;
		return wheelbase.GetWheelbaseHardwareType(originalType);
	}

	public static void RemoveUpgradeDropdown(SimDeviceType deviceType)
	{
		// Removes the device ID and destroys its dropdown; the entry is removed even when no
		// dropdown existed.
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradableDeviceIds.Remove(deviceType, out _);
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.settingExplainers.TryGetValue(deviceType, out SettingExplainerHandler behaviourHandler);
		if (behaviourHandler != null)
		{
			Destroy(behaviourHandler.gameObject);
		}
		
		SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.settingExplainers.Remove(deviceType);

		// When the last dropdown is gone the menu button is hidden and the general panel button is
		// clicked.
		if (SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.settingExplainers.Count == 0)
		{
			SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.DisableUpgradePanel();
		}
	}

	/// <summary>
	/// Disables the upgrade panel
	/// </summary>
	private void DisableUpgradePanel()
	{
		SetUpgradeMenuState(false);
		generalPanelButton.onClick.Invoke();
	}

	public static List<PedalUpgradeOverride> GetUpgradeOverridesPedals()
	{
		return SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal;
	}
}
