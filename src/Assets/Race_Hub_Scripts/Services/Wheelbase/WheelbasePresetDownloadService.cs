/*
 * Lets the user pick a save location, then collects the wheelbase preset files for one hardware
 * type from Azure blob storage and writes them into a single zip. DownloadWheelbasePresets opens
 * an asynchronous save panel, and its callback passes the chosen path to HandleZipDownload. That
 * method maps some hardware variants onto a shared preset type, then calls
 * DownloadPresetsForTypeAndZip. DownloadPresetsForTypeAndZip finds the matching blobs through
 * GetListOfPresetsForType, downloads each one as text and zips them by file name. Any exception
 * from these steps is reported through ErrorInformer.
 */
using QuavaVex.Services;
using Microsoft.Azure.Storage.Blob;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.Process_Managers.Services;
using ServicesAndManagers;
using SFB;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Microsoft.Azure.Storage;

namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    public static class WheelbasePresetDownloadService
    {
        private static readonly string DownloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        private static string EXPORT_TITLE = "Choose where to save the wheelbase presets";
        private static string PRESET_FOLDER_PARENT_BASE = "CalvelinWheelbasePresets/";
        private static string PRESET_FOLDER_BASE = "SimSportsWheelbase";

        private static readonly ExtensionFilter[] Extensions = new[]
        {
            new ExtensionFilter("Settings", "zip"),
        };

        public static void DownloadWheelbasePresets(WheelbaseHardwareType wheelbaseHardwareType)
        {
            // The suggested file name contains the hardware type. The bool returned by
            // HandleZipDownload is dropped inside this callback.
            FileSelectWrapper.SaveFilePanelAsync(EXPORT_TITLE, DownloadFolder, $"Calvelin SimSports Wheelbase {wheelbaseHardwareType} Presets", Extensions, (string path) => {
                HandleZipDownload(path, wheelbaseHardwareType);
            });
        }

        private static bool HandleZipDownload(string path, WheelbaseHardwareType wheelbaseHardwareType)
        {
            // A null or empty path ends the call before any storage access and returns false.
            if (string.IsNullOrEmpty(path)) { return false; }

            // Several variants share another type's preset folder: DorbeNix reads LaPrima presets,
            // DorbeNixPlus and LaPrimaPlus read Forte presets, and InitiumPlus reads Initium
            // presets.
            if (wheelbaseHardwareType == WheelbaseHardwareType.DorbeNix)
            {
                wheelbaseHardwareType = WheelbaseHardwareType.LaPrima;
            }
            if (wheelbaseHardwareType == WheelbaseHardwareType.DorbeNixPlus || wheelbaseHardwareType == WheelbaseHardwareType.LaPrimaPlus)
            {
                wheelbaseHardwareType = WheelbaseHardwareType.Forte;
            }
            if (wheelbaseHardwareType == WheelbaseHardwareType.InitiumPlus)
            {
                wheelbaseHardwareType = WheelbaseHardwareType.Initium;
            }

            try
            {
                DownloadPresetsForTypeAndZip(path, wheelbaseHardwareType);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage(e.Message);
                return false;
            }

            return true;
        }

        private static void DownloadPresetsForTypeAndZip(string path, WheelbaseHardwareType wheelbaseHardwareType)
        {
            List<CloudBlockBlob> relevantCloudBlockBlobs = GetListOfPresetsForType(wheelbaseHardwareType);
            
            List<string> names = new();
            List<string> contents = new();
            foreach (CloudBlockBlob blob in relevantCloudBlockBlobs)
            {
                // Keeps only the text after the last slash, so "dir/sub/p.json" becomes "p.json".
                // A name without a slash gives -1 + 1 = 0 and is kept whole.
                names.Add(blob.Name.Substring(blob.Name.LastIndexOf('/') + 1));
                contents.Add(blob.DownloadText());
            }
            ZipFilesService.ZipFiles(names, contents, path, out Exception ex, true);
            // ZipFiles reports failure through its out parameter. Rethrowing it lets
            // HandleZipDownload's catch show the message and return false.
            if(ex != null)
            {
                throw ex;
            }
        }

        private static List<CloudBlockBlob> GetListOfPresetsForType(WheelbaseHardwareType wheelbaseHardwareType)
        {
            var blobs = AzureConnectionManager.GetAllBlobsInRaceHubContainer();
            var relevantBlobsUri = new List<CloudBlockBlob>();
            foreach (var blob in blobs)
            {
                var raceHubUrlBase = string.Empty;
                // The racehub path prefix arrives through a callback and is read right after this
                // call.
                AzureConnectionManager.GetPathWithAction(AzurePaths.racehub, (s) => {
                    raceHubUrlBase = s;
                });
                // Only the top-level entry whose URI equals the blob base, plus the racehub
                // prefix, plus the preset parent folder is searched.
                if (blob.Uri == new Uri(AzureConnectionManager.CALVELIN_BLOB_URI + raceHubUrlBase + PRESET_FOLDER_PARENT_BASE))
                {
                    if (blob is CloudBlobDirectory dir)
                    {
                        foreach (var deviceBlob in dir.ListBlobs())
                        {
                            // Matches the device folder named after the mapped type, for example a
                            // URI ending in SimSportsWheelbaseForte/.
                            if (deviceBlob.Uri == new Uri(deviceBlob.Parent.Uri?.ToString() + PRESET_FOLDER_BASE + wheelbaseHardwareType.ToString() + "/"))
                            {
                                var blobFilesFolder = deviceBlob as CloudBlobDirectory;
                                if (blobFilesFolder != null)
                                {
                                    // Adds every entry listed in the matched device folder, cast
                                    // to a block blob.
                                    relevantBlobsUri.AddRange(blobFilesFolder.ListBlobs().Select(presetBlobs => presetBlobs as CloudBlockBlob));
                                }
                            }
                        }
                    }
                }
            }
            return relevantBlobsUri;
        }
    }
}
