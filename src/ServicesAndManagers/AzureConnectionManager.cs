/*
 * Resolves the storage folder paths for race hub and firmware downloads and lists the blobs in the
 * race hub container. The connection string is parsed when the class initializes. Awake stores the
 * relative folder paths in static fields, and GetAllBlobsInRaceHubContainer needs that to have run
 * first. Release builds use the release folders; debug sessions, the editor and every other build
 * type use the dev folders. Path lookups deliver their result through a callback rather than a
 * return value.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using UnityEngine;

namespace ServicesAndManagers
{
    public class AzureConnectionManager : SingletonMonoBehaviour<AzureConnectionManager>
    {
        /// <summary>
        /// The storage account: the connection string in the environment variable
        /// CLOUD_STORAGE_CONNECTION_STRING (e.g. a storage emulator's), otherwise the account below.
        /// </summary>
        public static readonly string AzureConnectionString = System.Environment.GetEnvironmentVariable("CLOUD_STORAGE_CONNECTION_STRING") ?? "BlobEndpoint=https://vendorstore.blob.example/;QueueEndpoint=https://vendorstore.queue.example/;FileEndpoint=https://vendorstore.file.example/;TableEndpoint=https://vendorstore.table.example/;SharedAccessSignature=<SAS_TOKEN>";

        /// <summary>
        /// Trimming trailing slashes before appending one leaves exactly one slash at the end, so
        /// the full paths built later never contain a double slash.
        /// </summary>
        public static readonly string CALVELIN_BLOB_URI = CloudStorageAccount.Parse(AzureConnectionString).BlobEndpoint.AbsoluteUri.TrimEnd('/') + "/";
        public const string DOWNLOAD_URL_BASE = "https://download.vendor.example/";
        public const string RACEHUB_URL_BASE_DEV = "racehubdev/";
        public const string FIRMWARE_URL_BASE_DEV = "firmwaredev/";
        public const string RACEHUB_URL_BASE_RELEASE = "racehub/";
        public const string FIRMWARE_URL_BASE_RELEASE = "firmware/";
        
        public static string FIRMWARE_URL_BASE;
        public static string RACEHUB_URL_BASE;
        public static IEnumerable<IListBlobItem> currentBlobList;

        void Awake()
        {
            //initializes base directories for downloads
            GetPathWithAction(AzurePaths.racehub, value => RACEHUB_URL_BASE = value);
            GetPathWithAction(AzurePaths.firmware, value => FIRMWARE_URL_BASE = value);
        }
        public static IEnumerable<IListBlobItem> GetAllBlobsInRaceHubContainer()
        {
            // Cuts the trailing slash from the stored path to get the container name, e.g.
            // "racehub/" becomes "racehub". Before Awake has run, RACEHUB_URL_BASE is still null.
            CloudBlobContainer raceHubContainer = CloudStorageAccount.Parse(AzureConnectionString).CreateCloudBlobClient().GetContainerReference(RACEHUB_URL_BASE.Substring(0, RACEHUB_URL_BASE.Length-1)); 
            
            return raceHubContainer.ListBlobs();
        }

        public static void GetPathWithAction(AzurePaths path, System.Action<string> action)
        {
            bool isReleaseVersion = IsReleaseVersion();
            // The action is invoked only for the racehub and firmware values; any other value
            // returns without calling it.
            switch (path)
            {
                case AzurePaths.racehub:
                    action.Invoke(isReleaseVersion ? RACEHUB_URL_BASE_RELEASE : RACEHUB_URL_BASE_DEV);
                    break;
                case AzurePaths.firmware:
                    action.Invoke(isReleaseVersion ? FIRMWARE_URL_BASE_RELEASE : FIRMWARE_URL_BASE_DEV);
                    break;
            }
        }

        public static void GetFullPathWithAction(AzurePaths path, System.Action<string> action)
        {
            // Prefixes the relative folder with the blob endpoint, e.g. the endpoint URI followed
            // by "firmwaredev/" in a dev build.
            GetPathWithAction(path, (azurePath)=> action.Invoke(CALVELIN_BLOB_URI + azurePath));
        }

        public static bool IsReleaseVersion()
        {
            // Debugging and editor runs always get the dev paths, whatever the version type.
            if (DebugManager.IsDebugging || DebugManager.IsEditor)
                return false;
            
            // Release candidates count as release, so they use the release folders.
            return SingletonMonoBehaviour<GetSWVersion>.Instance.versionType == SWVersionType.RELEASE || SingletonMonoBehaviour<GetSWVersion>.Instance.versionType == SWVersionType.RELEASECANDIDATE;
        }
    }
}
