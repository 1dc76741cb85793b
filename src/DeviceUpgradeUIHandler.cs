/*
 * Builds and runs the upgrade dropdown for one device type. UpdateUI first waits for a pedal if
 * the type is Pedal, then hands the actual and override values to UpdateUIFinalize. That method
 * finds the restriction matching the actual value, fills the dropdown with its allowed upgrades
 * and records which item index stands for which value. Picking an item, wired in SetDropdown,
 * looks up that index and opens a yes/no dialog: yes runs every registered upgrade action, and no
 * restores the dropdown's label. SetDropdown must run before UpdateUI, because the finalize step
 * and the cancel handler use the dropdown field without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class DeviceUpgradeUIHandler<T>
{
    [SerializeField] private SimDeviceType deviceType;
    [SerializeField] public LocalizedString upgradeDescriptionTitle;
    [SerializeField] public LocalizedString upgradeDescription;
    [SerializeField] public LocalizedString upgradeResetWarningTitle;
    [SerializeField] public LocalizedString upgradeResetWarning;
    [SerializeField] public LocalizedString upgradeWarningTitle;
    [SerializeField] public LocalizedString upgradeWarning;
    [SerializeField] public LocalizedString upgradeYesButtonText;
    [SerializeField] public LocalizedString revertYesButtonText;
    [SerializeField] private List<DeviceUpgradeRestriction<T>> deviceUpgradeRestrictions;

    private List<Action<T>> deviceUpgradeSelectActions = new();
    /// <summary>
    /// Maps the index of each added dropdown item to the device value it stands for. It is rebuilt
    /// by UpdateUIFinalize and read when an item is selected.
    /// </summary>
    private Dictionary<int, T> simDeviceDropdownAssociation = new();
    private DropDownMenuHandler dropDown;
    /// <summary>
    /// Override and actual values recorded by the latest UpdateUIFinalize. The cancel handler and
    /// the choice between revert and upgrade texts compare against them.
    /// </summary>
    T deviceEnumOverrideCurrent;
    T deviceEnumCurrent;

    public void AddDeviceUpgradeAction(Action<T> action)
    {
        deviceUpgradeSelectActions.Add(action);
    }

    public void SetDropdown(DropDownMenuHandler newDropdown)
    {
        dropDown = newDropdown;
        dropDown.AddDropdownActionSelected
        (
            delegate(int itemSelected)
            {
                // An index with no entry in the map shows error dialog code 3 instead of a
                // warning.
                if (simDeviceDropdownAssociation.TryGetValue(itemSelected, out var deviceEnum))
                {
                    SpawnUpgradeWarning(deviceEnum);
                }
                else
                {
                    DeviceUpgradeMediator.SpawnUpgradeErrorDialog(3);
                    ErrorInformer.AddErrorMessage(
                        "Unable to find dropdown device class association when selecting dropdown item. Code 3");
                }
            }
        );
    }

    private void SpawnUpgradeWarning(T upgradeEnum)
    {
        string upgradeType = DeviceNameHandler.GetDeviceName(deviceType, upgradeEnum);
        LocalizedString titleToUse;
        LocalizedString messageToUse;
        LocalizedString yesButtonText;
        
        // Choosing the actual device value means reverting an override, so the reset texts are
        // used. Any other value uses the upgrade texts.
        if (upgradeEnum.Equals(deviceEnumCurrent))
        {
            titleToUse = upgradeResetWarningTitle;
            messageToUse = upgradeResetWarning;
            yesButtonText = revertYesButtonText;
        }
        else
        {
            titleToUse = upgradeWarningTitle;
            messageToUse = upgradeWarning;
            yesButtonText = upgradeYesButtonText;
        }
        
        // Arguments are replaced rather than appended to. The same LocalizedString fields are
        // reused on every call, so each dialog gets only the current device name as its single
        // argument.
        titleToUse.Arguments = new List<object>();
        titleToUse.Arguments.Add(upgradeType);
        messageToUse.Arguments = new List<object>();
        messageToUse.Arguments.Add(upgradeType);

        DialogBoxHandler.SpawnUserAskDialog
        (
            titleToUse,
            messageToUse,
            yesButtonText,
            SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultCancelText,
            delegate()
            {
                YesButtonPressed(upgradeEnum);
            },
            NoButtonPressed
        );
    }

    private void YesButtonPressed(T upgradeEnum)
    {
        ErrorInformer.AddMessage($"Device upgrade to {upgradeEnum} attempted.");
        // A true result from running the action list is handled as failure, which shows error
        // dialog code 0 and logs it with a trace.
        if (ActionUtil.TryRunActionListWithT(deviceUpgradeSelectActions, upgradeEnum))
        {
            DeviceUpgradeMediator.SpawnUpgradeErrorDialog(0);
            ErrorInformer.AddErrorWithTrace("Unable to complete device upgrade actions. Code 0");
            return;
        }
    }

    private void NoButtonPressed()
    {
        // Deselects with index -1, then restores the label. It shows the no-upgrade text when no
        // override is active, otherwise the override device's name.
        dropDown.SelectDropDownMenuItem(-1,false);
        dropDown.currentMenuItemText.text = deviceEnumCurrent.Equals(deviceEnumOverrideCurrent) ? SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.noUpgradeString.GetLocalizedString() : DeviceNameHandler.GetDeviceName(deviceType,deviceEnumOverrideCurrent);
    }

    public IEnumerator UpdateUI()
    {
        if (deviceType == SimDeviceType.Pedal)
        {
            // For pedals only, this polls once per frame until MediatorPedalsMaster.pedalFound is
            // true. It gives up after 5 seconds of Time.time: started at 10.0, it aborts on the
            // first frame past 15.0, defocuses the panel and never finalizes.
            float timeOut = 5.0f;
            float startTime = Time.time;
            while (!MediatorPedalsMaster.pedalFound)
            {
                yield return new WaitForEndOfFrame();
                if (Time.time > startTime + timeOut)
                {
                    ErrorInformer.AddErrorWithTrace("Unable to change update UI since no pedal ever showed up.");
                    DeviceUpgradeMediator.DefocusUpgradePanel();
                    yield break;
                }
            }
        }

        UpdateUIFinalize(DeviceUpgradeMediator.GetActualDeviceEnum<T>(deviceType),DeviceUpgradeMediator.GetOverrideDeviceEnum<T>(deviceType));
    }

    public void UpdateUIFinalize(T deviceEnumOriginal, T deviceEnumOverride)
    {
        ErrorInformer.AddMessage(
            $"Changing update UI based on device class {deviceEnumOriginal} with override {deviceEnumOverride}");
        // Old items and the index map are cleared together, so indices restart from 0 and match
        // the new items.
        dropDown.DestroyAllDropDownMenuItems();
        simDeviceDropdownAssociation.Clear();
        foreach (DeviceUpgradeRestriction<T> restriction in deviceUpgradeRestrictions)
        {
            // Only the first restriction whose device value equals the actual value is used,
            // because the method returns after handling it.
            if (restriction.IsDeviceEnum(deviceEnumOriginal))
            {
                int spawnedButtonCount = 0;
                List<T> validUpgrades = restriction.GetValidUpgrades();
                for (int i = 0; i < validUpgrades.Count; i++)
                {
                    bool addedToDictionary = false;
                    T validEnum = validUpgrades[i];
                    // The actual value appears as the no-upgrade item only while an override is
                    // active, which lets the user revert. Other values are listed unless they
                    // equal the current override, which is already shown as selected.
                    if (deviceEnumOriginal.Equals(validEnum))
                    {
                        if (!deviceEnumOriginal.Equals(deviceEnumOverride))
                        {
                            dropDown.AddDropDownMenuItem(SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.noUpgradeString.GetLocalizedString(),false,false,false);
                            addedToDictionary = true;
                        }
                    }
                    else if (!validEnum.Equals(deviceEnumOverride))
                    {
                        string menuName = DeviceNameHandler.GetDeviceName(deviceType, validEnum);
                        dropDown.AddDropDownMenuItem(menuName, false, false, false);
                        addedToDictionary = true;
                    }

                    // The label and recorded values are set on every pass but depend only on the
                    // arguments, so the result matches setting them once. With an empty upgrade
                    // list they are never set.
                    if (deviceEnumOverride.Equals(deviceEnumOriginal))
                    {
                        dropDown.currentMenuItemText.text = SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.noUpgradeString.GetLocalizedString();
                    }
                    else
                    {
                        dropDown.currentMenuItemText.text = DeviceNameHandler.GetDeviceName(deviceType, deviceEnumOverride);
                    }

                    deviceEnumOverrideCurrent = deviceEnumOverride;
                    deviceEnumCurrent = deviceEnumOriginal;
                    // spawnedButtonCount advances only for items actually added, which keeps keys
                    // contiguous. For example, with upgrades [A, B, C], actual A and override B: A
                    // becomes index 0 with the no-upgrade text, B is skipped, and C becomes index
                    // 1.
                    if (addedToDictionary)
                    {
                        simDeviceDropdownAssociation.Add(spawnedButtonCount, validEnum);
                        spawnedButtonCount++;
                    }
                }

                DeviceUpgradeMediator.SetUpgradeMenuState(true);
                ErrorInformer.AddMessage("Change of update UI completed");
                return;
            }
        }
        // Reached when no restriction matches the actual value; the dropdown for this device type
        // is removed instead.
        ErrorInformer.AddMessage(
            "No device upgrade restriction found for device class. Disabling dropdown");
        DeviceUpgradeMediator.RemoveUpgradeDropdown(deviceType);
    }

    public bool CompareDeviceType(SimDeviceType deviceTypeToCompare)
    {
        return deviceType.Equals(deviceTypeToCompare);
    }

    public SimDeviceType GetDeviceType()
    {
        return deviceType;
    }

    public int GetUpgradeRestrictionsCount()
    {
        return deviceUpgradeRestrictions.Count;
    }
}
