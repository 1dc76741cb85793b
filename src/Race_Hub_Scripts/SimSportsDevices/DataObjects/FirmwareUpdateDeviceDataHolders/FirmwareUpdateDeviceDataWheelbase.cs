/*
 * Carries a wheelbase's user profiles and hardware settings across a firmware update.
 * GetDataFromDevice takes a deep-copied snapshot, and ExportDeviceData strips the device presets
 * from it and writes each remaining profile to an XML backup. The CO_ApplyDataToDevice coroutine
 * later writes the profiles into the slots after the presets, waits for a queued check against the
 * device, restores the settings and saves. Backups are deleted only if every compared profile
 * matched. The three calls must run in that order on one instance, since they share the trimmed
 * profile list, the backup path and the exported paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.StatusHolders;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using DeepCopy;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Wheelbase;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareUpdateDeviceDataHolders
{
    public class FirmwareUpdateDeviceDataWheelbase : IFirmwareUpdateDeviceData
    {
        /// <summary>
        /// Identity captured at snapshot time; DeviceIdsMatch compares against these to recognise
        /// the same unit after the update.
        /// </summary>
        private SimSportsDeviceIdentifier _deviceIdentifier;
        private string _serialNumber;

        /// <summary>
        /// Only its struct version fields are read, by DeviceDataIsDifferent.
        /// </summary>
        private WheelbaseProfileStoreHeader _profileStoreHeader;
        private List<WheelbaseProfile> _profiles;
        private byte _defaultProfilesCount;
        /// <summary>
        /// Device slot index of the default profile, counting preset slots.
        /// </summary>
        private ushort _defaultProfileIndex;

        private bool _trackingCenterDampingPosition;
        private bool _resonanceReductionEnabled;
        private bool _torqueSaturationSoundEnabled;
        private int _handsOffDetectionLevel;
        private WheelbaseLedSettings _ledSetting;
        private System.Drawing.Color _ledColor;
        private uint _addrDesktopSpringGain;

        private bool _bitAudibleNotificationsEnabled;

        /// <summary>
        /// Set by ExportDeviceData; ExportProfile builds file paths from it.
        /// </summary>
        string pathProfileBackupDirectory;

        /// <summary>
        /// Set only by the queued validation command when it finishes without an exception.
        /// </summary>
        bool _profilesSent;

        /// <summary>
        /// Paths of backups that were actually written; these are the only files the apply step
        /// deletes.
        /// </summary>
        List<string> exportedProfilePaths = new List<string>();

        /// <summary>
        /// Starts true and can only turn false, once any compared profile differs.
        /// </summary>
        bool _profileDataMatches = true;

        /// <summary>
        /// One cached yield instruction reused on every frame the coroutine waits.
        /// </summary>
        readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Blocks a second concurrent apply on this instance.
        /// </summary>
        bool dataApplicationRoutineRunning;

        public void GetDataFromDevice(SimSportsDevice device)
        {
            // A non-wheelbase device is logged and leaves the snapshot untouched.
            if (!DeviceTypesMatch(device, out SimSportsWheelbase wheelbase)) return;

            _deviceIdentifier = wheelbase.GetDeviceIdentifier();
            // Deep copies keep the snapshot independent of later changes to the device object.
            _serialNumber = DeepCopier.Copy(wheelbase.SerialNumber);

            _profileStoreHeader = wheelbase.ProfileStoreHeader;
            _profiles = DeepCopier.Copy(wheelbase.Profiles);
            // Number of preset slots reported in the latest status reply.
            _defaultProfilesCount = wheelbase.latestPacket.Item1.defaultProfilesCount;
            _defaultProfileIndex = wheelbase.DefaultProfileIndex;

            _trackingCenterDampingPosition = wheelbase.TrackingCenterDampingPosition;
            _resonanceReductionEnabled = wheelbase.ResonanceReductionEnabled;
            _torqueSaturationSoundEnabled = wheelbase.TorqueSaturationSoundEnabled;
            _handsOffDetectionLevel = wheelbase.HandsOffDetectionLevel;
            _ledSetting = wheelbase.LedSetting;
            _ledColor = wheelbase.RGB;
            // Read through the wheelbase indexer by hardware setting address.
            _addrDesktopSpringGain = wheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain];

            _bitAudibleNotificationsEnabled = wheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA].Status;
        }

        public void ExportDeviceData(SimSportsDevice device)
        {
            if (!DeviceTypesMatch(device, out SimSportsWheelbase wheelbase))
            {
                ErrorInformer.AddErrorMessage("Device types didn't match - No device data exported");
                return;
            }

            // A Backup subfolder of the wheelbase default export directory, joined with
            // backslashes.
            pathProfileBackupDirectory = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase) + "\\" + "Backup";

            if (!Directory.Exists(pathProfileBackupDirectory))
            {
                Directory.CreateDirectory(pathProfileBackupDirectory);
            }

            // remove potential wheelbase presets
            for (var i = 0; i < wheelbase.latestPacket.Item1.defaultProfilesCount; i++)
            {
                // Stops early when fewer profiles than presets were captured.
                if (_profiles.Count == 0) break;
                _profiles.RemoveAt(0);
            }

            ErrorInformer.AddMessage($"Exporting {_profiles.Count} profiles before update of Wheelbase");
            
            foreach (WheelbaseProfile profile in _profiles)
            {
                string exportedPath = ExportProfile(profile, wheelbase);
                
                // A failed export yields null and is not recorded, so nothing is deleted for it
                // later.
                if (exportedPath != null) exportedProfilePaths.Add(exportedPath);
            }
        }

        public IEnumerator CO_ApplyDataToDevice(SimSportsDevice device, string inputLockerText, string errorDialogTitle, string errorDialogText, Action<bool> successCallback)
        {
            // A mismatch reports failure through the callback.
            if (!DeviceTypesMatch(device, out SimSportsWheelbase wheelbase))
            {
                ErrorInformer.AddErrorMessage("Device types do not match for wheelbases - aborting data application to wheelbase");
                successCallback.Invoke(false);
                yield break;
            }

            // A concurrent run exits without calling successCallback.
            if (dataApplicationRoutineRunning)
            {
                ErrorInformer.AddErrorWithTrace("Device firmware update data application routine was already running");
                yield break;
            }

            dataApplicationRoutineRunning = true;

            // Input stays locked while profiles are queued and settings saved; the validation
            // command below releases it only on a mismatch.
            InputLockerManager.EnableInputLocker();

            ApplyProfiles(wheelbase, errorDialogTitle, errorDialogText);
            // Start of a 5-second wall-clock wait for the queued validation to set _profilesSent,
            // polled once per frame; if the queue needs 6 seconds, the routine reports false.
            DateTime timeProfilesQueued = DateTime.Now;

            while (!_profilesSent && (DateTime.Now - timeProfilesQueued).TotalSeconds < 5)
            {
                yield return _waitForEndOfFrame;
            }

            // On a timeout the input locker stays enabled and the routine flag stays set; the
            // failure callback's owner releases the locker and drops this instance.
            if (!_profilesSent)
            {
                successCallback.Invoke(false);
                yield break;
            }

            // Hardware settings are restored only after the profiles have been sent and checked.
            wheelbase.TrackingCenterDampingPosition = _trackingCenterDampingPosition;
            wheelbase.ResonanceReductionEnabled = _resonanceReductionEnabled;
            wheelbase.TorqueSaturationSoundEnabled = _torqueSaturationSoundEnabled;
            wheelbase.HandsOffDetectionLevel = _handsOffDetectionLevel;
            wheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain] = _addrDesktopSpringGain;
            wheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA] = new StatusHolderBool(_bitAudibleNotificationsEnabled);
            
            SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.SaveToWheelbaseWithLocker(wheelbase, true, 10, inputLockerText);
            // Waits on the static CurrentlySaving flag with no timeout of its own.
            while (WheelbaseDataMediator.CurrentlySaving)
            {
                yield return _waitForEndOfFrame;
            }

            // On any mismatch the backups are kept, next to the folder opened during validation.
            if (_profileDataMatches)
            {
                foreach (var exportedPath in exportedProfilePaths)
                {
                    // Each deletion has its own try, so one failing file does not stop the others.
                    try
                    {
                        if (File.Exists(exportedPath))
                        {
                            ErrorInformer.AddMessage("Deleting auto exported profile at path: " + exportedPath);
                            File.Delete(exportedPath);
                        }
                        else
                        {
                            ErrorInformer.AddErrorMessage("Auto exported profile file could not be found at path: " + exportedPath);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddMessage("Fault while trying deletion of auto exported profile at path: " + exportedPath);
                        ErrorInformer.AddException(e);
                    }
                }
            }
            
            // Cleared only on the success path, just before the callback.
            wheelbase.AwaitingFirmwareDataAfterUpdate = false;
            successCallback.Invoke(true);
        }

        void ApplyProfiles(SimSportsWheelbase wheelbase, string errorDialogTitle, string errorDialogText)
        {
            // Highest device slot index a profile may occupy.
            int maxIndexAllowed = SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.dropDownDataHandler.GetMaxIndexAllowedInDropdown();

            // sent profiles to wheelbase
            WheelbaseStatusReplyPacket statusReplyPacket = wheelbase.latestPacket.Item1;
            // Slots run from the preset count up to presets plus user profiles, e.g. 3 presets and
            // 5 profiles give slots 3 to 7 and list indexes 0 to 4.
            int totalProfiles = _profiles.Count + statusReplyPacket.defaultProfilesCount;

            ErrorInformer.AddMessage($"Adding {_profiles.Count} profiles to wheelbase");

            for (int i = statusReplyPacket.defaultProfilesCount; i < totalProfiles; i++)
            {
                int profileIndex = i - statusReplyPacket.defaultProfilesCount;

                // With a limit of 6 in that example, slot 7 is not sent and the user gets a
                // notification instead.
                if (i > maxIndexAllowed)
                {
                    // @formatter:off
                    DialogBoxHandler.AddToNotificationQueue("" +
                                                            $"Profile count on wheelbase has been exceeded" +
                                                            $"\nAuto exported wheelbase preset: " + _profiles[profileIndex].Name,
                        15,
                        null,
                        ColorStyleNames.BORDERSURFACE);
                    // @formatter:on
                }
                else
                {
                    // The last argument is true only for the final slot of the loop.
                    wheelbase.CommunicationService.AddProfileWithAction(_profiles[profileIndex], false, i == totalProfiles - 1);

                    // _defaultProfileIndex is compared against the device slot index, not a
                    // user-profile index.
                    if (i == _defaultProfileIndex)
                    {
                        // check if default profile was set
                        if (statusReplyPacket.defaultProfileIndex != _defaultProfileIndex)
                        {
                            wheelbase.CommunicationService.SetDefaultProfileWithAction(i);
                        }
                    }
                }
            }

            // Queued after the profile commands; the validation below is queued after it.
            wheelbase.CommunicationService.RequestStatusUpdateWithAction(0, false, 100);
            
            // Runs when the command queue reaches it, not now, so it reads the wheelbase profiles
            // and this instance's state at that later time.
            wheelbase.CommunicationService.AddDummyCommandToQueue(() =>
            {
                try
                {
                    ErrorInformer.AddMessage($"Validating wheelbase FW data with saved data for {_profiles.Count} profiles");
                  
                    // Device slot i is compared with snapshot entry i minus the preset count.
                    for (int i = statusReplyPacket.defaultProfilesCount; i < wheelbase.Profiles.Count; i++)
                    {
                        // More profiles on the device than were saved is logged and ends the
                        // comparison.
                        if (i - statusReplyPacket.defaultProfilesCount >= _profiles.Count)
                        {
                            ErrorInformer.AddErrorMessage($"Fewer profiles saved for wheelbase ({_profiles.Count}), than what is present on wheelbase: {wheelbase.Profiles.Count}");
                            break;
                        }

                        WheelbaseProfile wheelbaseProfile = wheelbase.Profiles[i];
                        
                        if (!wheelbaseProfile.SettingsAreEqual(_profiles[i - statusReplyPacket.defaultProfilesCount]))
                        {
                            _profileDataMatches = false;
                
                            ErrorInformer.AddErrorWithTrace($"Profile {wheelbaseProfile.Name} at index {i} did not match FW data");
                        }
                    }

                    // open folder if profiles didn't match
                    if (!_profileDataMatches)
                    {
                        // On a mismatch the backup folder is opened and input unlocked before the
                        // confirmation dialog is shown.
                        System.Diagnostics.Process.Start(XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase) + "\\" + "Backup");
                        InputLockerManager.DisableInputLocker();
                        DialogBoxHandler.SpawnConfirmationDialogAsync(errorDialogTitle, errorDialogText);
                    }
                    
                    ErrorInformer.AddMessage("Completed transfer of profiles to wheelbase");
                    // An exception before this point leaves _profilesSent false, so the coroutine
                    // times out after 5 seconds and reports failure.
                    _profilesSent = true;
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage("Error while trying to transfer profiles to wheelbase");
                    ErrorInformer.AddException(e);
                }
            });
        }

        string ExportProfile(WheelbaseProfile profile, SimSportsWheelbase wheelbase)
        {
            WheelbaseProfileXML profileXml = new WheelbaseProfileXML(profile, wheelbase);
            // Profiles with the same default file name map to the same backup path.
            profileXml.DefaultFileName += " - Auto Exported";

            string path = pathProfileBackupDirectory;
            path = path + "\\" + profileXml.DefaultFileName + ".xml";

            if (XMLImportExportService.ExportXmlToPath(profileXml, path, false, XmlImportExportType.Preset))
            {
                return path;
            }

            // Null tells ExportDeviceData that the export failed.
            return null;
        }

        /// <summary>
        /// Device type, identifier and serial number must all match; suppressWarnings only silences
        /// the type-mismatch log.
        /// </summary>
        public bool DeviceIdsMatch(SimSportsDevice device, bool suppressWarnings = false)
        {
            if (!DeviceTypesMatch(device, out SimSportsWheelbase wheelbase, suppressWarnings)) return false;
            
            if (!wheelbase.GetDeviceIdentifier().Equals(_deviceIdentifier)) return false;

            return wheelbase.SerialNumber.Equals(_serialNumber);
        }

        public bool DeviceDataIsDifferent(SimSportsDevice device)
        {
            // Non-wheelbase devices give false; otherwise only the profile store struct version is
            // compared, e.g. 2.1 saved against 2.2 on the device gives true.
            if (!DeviceTypesMatch(device, out SimSportsWheelbase wheelbase)) return false;
            
            // @formatter:off
            return _profileStoreHeader.structversion_major != wheelbase.ProfileStoreHeader.structversion_major ||
                   _profileStoreHeader.structversion_minor != wheelbase.ProfileStoreHeader.structversion_minor;
            // @formatter:on
        }

        /// <summary>
        /// The type is read from the device identifier; the cast then throws if the identifier says
        /// wheelbase but the object is another class.
        /// </summary>
        static bool DeviceTypesMatch(SimSportsDevice device, out SimSportsWheelbase wheelbase, bool suppressWarnings = false)
        {
            if (device.GetDeviceIdentifier().DeviceType != SimDeviceType.Wheelbase)
            {
                if (!suppressWarnings) ErrorInformer.AddErrorWithTrace($"Incorrect device type {device.GetDeviceIdentifier().DeviceType} for wheelbase update data holder.");
                wheelbase = null;
                return false;
            }

            wheelbase = ((SimSportsWheelbase) device);
            return true;
        }
    }
}
