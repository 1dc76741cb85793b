/*
 * Reads the online storage listings once in the background, building a map from firmware folder to
 * its images sorted by version, and picking the highest program version folder with its installer
 * and changelog. Device code then compares installed firmware and bootloader versions against that
 * map, and the update methods use it to download the newest image. A device update sends the
 * device into its bootloader, waits for the matching bootloader device, flashes the image over DFU
 * and removes the bootloader devices from the manager. IsUpdatingFirmware is raised for the span
 * of each update task and cleared in its finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using DeviceProgramming.Memory;
using LibUsbDfu;
using LibUsbDotNet;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.BootloaderDevices;
using QuavaVex.SimSportsDevices.Manager;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using ServicesAndManagers;
using UnityEngine;

namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>
    /// The newest program and firmware versions online, and the updates to them. Storage layout:
    /// the program container holds a folder per version ("1.4.0/") with the installer (.exe) and
    /// changelog.txt; the firmware container holds "&lt;firmware identifiers joined by /&gt;/&lt;version&gt;.bin"
    /// (e.g. "SteeringWheel/Display/Invicta/2.1.0.bin"), bootloaders likewise under ".../bootloader/".
    /// The online lists are read once, when this class is first used; until then, offline, and when
    /// they cannot be read, no version is known.
    /// </summary>
    public static partial class SoftwareUpdateService
    {
        private const string ChangelogFileName = "changelog.txt";
        private const string BootloaderFolder = "bootloader";
        /// <summary>
        /// How long UpdateSimSportsDeviceFirmware polls, every 100 ms, for the bootloader device to
        /// appear before giving up.
        /// </summary>
        private const int BootloaderWaitMilliseconds = 20000;
        private const int DialogCloseMilliseconds = 500;

        /// <summary>
        /// Set before each update task starts and cleared in its finally, so a throwing update
        /// still clears it.
        /// </summary>
        public static bool IsUpdatingFirmware { get; private set; }
        public static Version OnlineVersion { get; private set; }
        /// <summary>
        /// Stays Unknown until a version folder is found online and Application.version parses.
        /// </summary>
        public static UpdateState SoftwareUpdateState { get; private set; } = UpdateState.Unknown;
        /// <summary>
        /// Text of changelog.txt in the newest version folder; stays empty when there is none or
        /// the check did not run.
        /// </summary>
        public static string _changelogCurrent = string.Empty;
        /// <summary>
        /// Raised after the lists were read or reading threw; the quit and offline paths return
        /// before it, so it is not raised then.
        /// </summary>
        public static event EventHandler EventHandlerSoftwareVersionChecked;

        /// <summary>
        /// The .exe of the newest version folder; while null, DownloadAndInstallNewestVersion
        /// reports failure.
        /// </summary>
        private static CloudBlockBlob _installerBlob;
        /// <summary>
        /// Firmware folder ("Pedal", "Pedal/bootloader", ...) to its images by version.
        /// </summary>
        private static Dictionary<string, SortedList<Version, CloudBlockBlob>> _firmwareOnline = new();

        static SoftwareUpdateService()
        {
            // A static constructor runs once, on first use of the class; the check runs on the
            // thread pool so that first use does not wait for storage.
            Task.Run(CheckOnlineVersions);
        }

        public static string GetCurrentVersionPresentableString(bool withBuildNumber)
        {
            // A version string that does not parse is shown as it stands.
            return Version.TryParse(Application.version, out var version) ? PresentableString(version, withBuildNumber) : Application.version;
        }

        public static string GetOnlineVersionPresentableString()
        {
            return OnlineVersion == null ? string.Empty : PresentableString(OnlineVersion, false);
        }

        private static string PresentableString(Version version, bool withBuildNumber)
        {
            int fieldCount = version.Build < 0 ? 2 : version.Revision < 0 ? 3 : 4;
            return version.ToString(withBuildNumber ? fieldCount : Math.Min(fieldCount, 3));
        }

        /// <summary>
        /// Waits for the storage folders to be set, reads the online lists, and then lets the
        /// devices initialize, online or not.
        /// </summary>
        private static void CheckOnlineVersions()
        {
            try
            {
                // Polls every 100 ms until both folders are set, and stops if the program is
                // quitting.
                while (AzureConnectionManager.RACEHUB_URL_BASE == null || AzureConnectionManager.FIRMWARE_URL_BASE == null)
                {
                    if (ApplicationQuitManager.IsQuitting)
                        return;
                    Thread.Sleep(100);
                }

                // Offline the storage client would only retry until it gives up.
                if (!InternetConnectionService.IsConnectedToInternet)
                {
                    ErrorInformer.AddMessage("Cloud storage out of reach: online versions not checked");
                    return;
                }
                // Both containers are read through one blob client built from the connection
                // string.
                var client = CloudStorageAccount.Parse(AzureConnectionManager.AzureConnectionString).CreateCloudBlobClient();
                // Example: "SteeringWheel/Display/Invicta/2.1.0.bin" gives folder
                // "SteeringWheel/Display/Invicta" and version 2.1.0; GetDirectoryName returns
                // backslashes on Windows, hence the Replace. Names whose file part is no version,
                // such as a changelog, and blobs at the container root are dropped. Bootloader
                // images form their own key ending in "/bootloader". Two blobs with the same
                // version in one folder keep the first. The SortedList orders versions ascending.
                _firmwareOnline = ListBlobs(client, AzureConnectionManager.FIRMWARE_URL_BASE)
                    .Select(blob => (blob, folder: Path.GetDirectoryName(blob.Name)?.Replace('\\', '/'), version: ParseVersion(Path.GetFileNameWithoutExtension(blob.Name))))
                    .Where(x => x.version != null && !string.IsNullOrEmpty(x.folder))
                    .GroupBy(x => x.folder)
                    .ToDictionary(group => group.Key, group => new SortedList<Version, CloudBlockBlob>(group.GroupBy(x => x.version).ToDictionary(x => x.Key, x => x.First().blob)));

                // The version comes from the first path segment, so "1.4.0/setup.exe" belongs to
                // 1.4.0; segments that are no version are ignored, and only the highest version's
                // group is kept.
                var versionFolders = ListBlobs(client, AzureConnectionManager.RACEHUB_URL_BASE)
                    .Select(blob => (blob, version: ParseVersion(blob.Name.Split('/')[0])))
                    .Where(x => x.version != null)
                    .GroupBy(x => x.version)
                    .OrderByDescending(group => group.Key)
                    .FirstOrDefault();
                if (versionFolders != null)
                {
                    _installerBlob = versionFolders.Select(x => x.blob).FirstOrDefault(blob => blob.Name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                    // The changelog is downloaded here, on the checking thread; a missing one
                    // leaves the text empty.
                    _changelogCurrent = versionFolders.Select(x => x.blob).FirstOrDefault(blob => blob.Name.EndsWith("/" + ChangelogFileName, StringComparison.OrdinalIgnoreCase))?.DownloadText() ?? string.Empty;
                    OnlineVersion = versionFolders.Key;
                    // With online 1.4.1 and current 1.4.0 the state is OutDated; with online equal
                    // or older it is UpToDate.
                    if (Version.TryParse(Application.version, out var currentVersion))
                        SoftwareUpdateState = OnlineVersion > currentVersion ? UpdateState.OutDated : UpdateState.UpToDate;
                }
                ErrorInformer.AddMessage($"Online versions checked: program {GetOnlineVersionPresentableString()}, firmware of {_firmwareOnline.Count} kinds");
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage("Could not read the online versions");
                ErrorInformer.AddException(ex);
            }
            finally
            {
                // Set in finally so the devices can initialize even after a quit, an offline start
                // or a failed read.
                SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            }
            EventHandlerSoftwareVersionChecked?.Invoke(null, EventArgs.Empty);
        }

        private static IEnumerable<CloudBlockBlob> ListBlobs(CloudBlobClient client, string containerFolder)
        {
            // The container name is given without its trailing slash; the flat listing returns
            // every blob in subfolders under its full path, which the folder and version parsing
            // above relies on.
            return client.GetContainerReference(containerFolder.TrimEnd('/')).ListBlobs(useFlatBlobListing: true).OfType<CloudBlockBlob>();
        }

        private static Version ParseVersion(string text) => Version.TryParse(text, out var version) ? version : null;

        /// <summary>
        /// Joins the enum names, so [SteeringWheel, Display, Invicta] gives
        /// "SteeringWheel/Display/Invicta"; this must match the storage folder exactly, as the map
        /// uses the default case-sensitive string comparer.
        /// </summary>
        private static string FirmwareFolder(List<Enum> firmwareIdentifiers) => string.Join("/", firmwareIdentifiers);

        private static KeyValuePair<Version, CloudBlockBlob>? NewestOnline(string folder)
        {
            // Last is the highest version, as the list is sorted ascending; null for an unknown
            // folder, and for every folder before the check has filled the map.
            return _firmwareOnline.TryGetValue(folder, out var versions) && versions.Count > 0 ? versions.Last() : null;
        }

        public static IFirmwareVersion GetNewestFirmwareVersion(List<Enum> firmwareIdentifiers)
        {
            var newest = NewestOnline(FirmwareFolder(firmwareIdentifiers));
            return newest == null ? null : new VersionBasedFirmwareVersion(newest.Value.Key) { Updateable = true };
        }

        public static void CheckFirmwareVersionVsOnline(List<Enum> firmwareIdentifiers, VersionBasedFirmwareVersion firmwareVersion)
        {
            CheckVersionVsOnline(FirmwareFolder(firmwareIdentifiers), firmwareVersion);
        }

        public static void CheckBootloaderVersionVsOnline(List<Enum> firmwareIdentifiers, VersionBasedFirmwareVersion bootloaderVersion)
        {
            CheckVersionVsOnline(FirmwareFolder(firmwareIdentifiers) + "/" + BootloaderFolder, bootloaderVersion);
        }

        /// <summary>
        /// Older than the newest online is OutDated, newer is UnsupportedTooNew; with nothing
        /// online the state is left as it is.
        /// </summary>
        private static void CheckVersionVsOnline(string folder, VersionBasedFirmwareVersion version)
        {
            var newest = NewestOnline(folder);
            // A device whose version is unknown, or whose folder has nothing online, keeps its
            // state and Updateable flag.
            if (version?.Version == null || newest == null)
                return;
            version.Updateable = true;
            // With 2.1.0 online: 2.0.0 is OutDated, 2.2.0 is UnsupportedTooNew, 2.1.0 is UpToDate.
            version.SetUpdateState(version.Version < newest.Value.Key ? UpdateState.OutDated : version.Version > newest.Value.Key ? UpdateState.UnsupportedTooNew : UpdateState.UpToDate);
        }

        /// <summary>
        /// Downloads the newest installer in the background, reporting (progress 0 to 1, bytes per
        /// second, done). The returned action starts the installer and quits the program.
        /// </summary>
        public static Action DownloadAndInstallNewestVersion(Action<float, int, bool> progressAction, Action failedAction)
        {
            // The blob is read once, so this download uses one installer throughout.
            var blob = _installerBlob;
            if (blob == null)
            {
                ErrorInformer.AddErrorMessage("No installer of the newest version online");
                failedAction();
                return null;
            }
            // The installer keeps its blob's file name in the Updates folder.
            string path = GetWinUserDataPath() + "Updates\\" + Path.GetFileName(blob.Name);
            Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Fetching the attributes fills Properties.Length, the total size the progress
                    // divides by.
                    blob.FetchAttributes();
                    var watch = Stopwatch.StartNew();
                    var buffer = new byte[81920];
                    long done = 0;
                    using (var source = blob.OpenRead())
                    using (var target = File.Create(path))
                    {
                        for (int read; (read = source.Read(buffer, 0, buffer.Length)) > 0;)
                        {
                            target.Write(buffer, 0, read);
                            done += read;
                            // Progress is reported after every chunk, from the background thread.
                            // Example: 40 MB of 80 MB after 4 s gives 0.5 and 10 MB per second in
                            // bytes. The Max calls keep a zero length or zero elapsed time from
                            // dividing by zero.
                            progressAction((float)done / Math.Max(1, blob.Properties.Length), (int)(done / Math.Max(0.001, watch.Elapsed.TotalSeconds)), false);
                        }
                    }
                    // The final report has speed -1 and the done flag set.
                    progressAction(1f, -1, true);
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddException(ex);
                    failedAction();
                }
            });
            // The action is returned at once, while the download still runs; it should be called
            // only after the done report, when the file is complete.
            return () =>
            {
                Process.Start(path);
                Application.Quit();
            };
        }

        /// <summary>
        /// Sends the device into its bootloader once the asking dialog is gone (it is destroyed at
        /// the end of its frame, and the device's removal must not find it), waits for it to come
        /// back as a bootloader device of the same type, and flashes the newest firmware through that.
        /// </summary>
        public static void UpdateSimSportsDeviceFirmware(SimSportsDevice device)
        {
            // Taken before the task starts, as the device is compared with the bootloader devices
            // by this type.
            var deviceType = device.GetDeviceIdentifier().DeviceType;
            IsUpdatingFirmware = true;
            Task.Run(() =>
            {
                try
                {
                    Thread.Sleep(DialogCloseMilliseconds);
                    device.EnterBootloaderMode();
                    var watch = Stopwatch.StartNew();
                    SimSportsBootloaderDevice bootloader;
                    // Polls the manager every 100 ms for the first bootloader device of the same
                    // type, whichever unit it is, for up to 20 s.
                    while ((bootloader = GlobalDeviceManager.BootloaderDevices.Values.FirstOrDefault(x => x.GetDeviceIdentifier().DeviceType == deviceType)) == null &&
                           watch.ElapsedMilliseconds < BootloaderWaitMilliseconds)
                    {
                        Thread.Sleep(100);
                    }
                    // No bootloader device is logged; a CAN device goes to FlashCanDevice; any
                    // other is flashed over DFU with the bootloader's own ids, folders and start
                    // address.
                    if (bootloader == null)
                        ErrorInformer.AddErrorMessage($"{device.GetDeviceName()} did not come back in bootloader mode - firmware not updated");
                    else if (bootloader.IsCanDevice)
                        FlashCanDevice(bootloader);
                    else
                        Flash(bootloader.GetBootloaderIds(), bootloader.GetFirmwareIdentifiers(), bootloader.GetAddressFirmwareStart(), bootloader.GetDeviceName(), bootloader.GetUnsafeFlag());
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddException(ex);
                }
                finally
                {
                    IsUpdatingFirmware = false;
                }
            });
        }

        public static void UpdateDeviceTypeInBootloaderModeWithTask(PidVidHolder[] bootloaderIds, SimSportsDeviceIdentifier deviceIdentifier, List<Enum> firmwareIdentifiers, ulong addressFirmwareStart, string deviceName, bool unsafeFlag)
        {
            RunFirmwareUpdate(() => Flash(bootloaderIds, firmwareIdentifiers, addressFirmwareStart, deviceName, unsafeFlag));
        }

        public static void UpdateCanDeviceInBootloaderModeWithTask(SimSportsBootloaderDevice device)
        {
            RunFirmwareUpdate(() => FlashCanDevice(device));
        }

        private static void RunFirmwareUpdate(Action update)
        {
            // Set on the caller's thread before the task starts, so the flag is visible as soon as
            // this method returns.
            IsUpdatingFirmware = true;
            Task.Run(() =>
            {
                try
                {
                    update();
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddException(ex);
                }
                finally
                {
                    IsUpdatingFirmware = false;
                }
            });
        }

        /// <summary>
        /// Writes the newest firmware image over DFU from the given start address, then takes the
        /// bootloader device out of the manager, as the device restarts into the new firmware.
        /// </summary>
        private static void Flash(PidVidHolder[] bootloaderIds, List<Enum> firmwareIdentifiers, ulong addressFirmwareStart, string deviceName, bool unsafeFlag)
        {
            // A bootloader flagged unsafe is refused before anything is downloaded.
            if (unsafeFlag)
            {
                ErrorInformer.AddErrorMessage($"{deviceName} has a bootloader that cannot be updated safely - firmware not updated");
                return;
            }
            var newest = NewestOnline(FirmwareFolder(firmwareIdentifiers));
            if (newest == null)
            {
                ErrorInformer.AddErrorMessage($"No firmware online for {deviceName}");
                return;
            }
            byte[] image;
            using (var stream = new MemoryStream())
            {
                // The whole image is downloaded into memory before the device is touched.
                newest.Value.Value.DownloadToStream(stream);
                image = stream.ToArray();
            }

            var memory = new RawMemory();
            // The image goes in as one segment starting at the firmware start address.
            memory.TryAddSegment(new Segment(addressFirmwareStart, image));
            // The first id pair with a USB device present is used, and the DFU device is opened on
            // that pair.
            var ids = bootloaderIds.FirstOrDefault(x => UsbDevice.AllDevices.Any(device => device.Vid == x.Vid && device.Pid == x.Pid));
            if (ids == null)
            {
                ErrorInformer.AddErrorMessage($"{deviceName} is not in bootloader mode - firmware not updated");
                return;
            }
            ErrorInformer.AddMessage($"Updating {deviceName} to firmware {newest.Value.Key}");
            using (var dfuDevice = Device.OpenFirst(UsbDevice.AllDevices, ids.Vid, ids.Pid))
            {
                dfuDevice.DownloadFirmware(memory);
                // Manifest is the DFU step after the download in which the device takes on the new
                // image.
                dfuDevice.Manifest();
                dfuDevice.Close();
            }
            // ToList copies the matches first, so removing them from the manager does not disturb
            // the enumeration; CAN bootloaders are left alone, and each is disposed only when its
            // removal succeeded.
            foreach (var bootloader in GlobalDeviceManager.BootloaderDevices.Values.Where(x => !x.IsCanDevice && bootloaderIds.Any(id => id.Vid == x.PidVidHolder.Vid && id.Pid == x.PidVidHolder.Pid)).ToList())
            {
                if (GlobalDeviceManager.TryRemoveBootloaderDevice(bootloader.GetDeviceHashId(), out _))
                    bootloader.Dispose();
            }
            ErrorInformer.AddMessage($"Updated {deviceName} to firmware {newest.Value.Key}");
        }

        /// <summary>
        /// A device behind a CAN host would be flashed through the host's communicator; no such
        /// transfer is known here, so the update is refused.
        /// </summary>
        private static void FlashCanDevice(SimSportsBootloaderDevice device)
        {
            // Runs inside the update task, so the caller's finally still clears
            // IsUpdatingFirmware.
            ErrorInformer.AddErrorMessage($"{device.GetDeviceName()} sits behind a CAN host; its firmware cannot be updated from here");
        }
    }
}
