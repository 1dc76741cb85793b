/*
 * Shows the start-up dialogs: a photosensitivity warning built from localized strings, and a
 * voucher dialog whose texts and optional icon are downloaded from the race hub blob container.
 * Start runs both coroutines side by side, so the warning is requested at once while the voucher
 * coroutine waits on downloads. The voucher steps run in order: parse the JSON into _voucherInfo,
 * load the icon into _voucherIcon, then check the show flags. GetVoucherLink and
 * VoucherDialogAvailable return null or false until that JSON has loaded.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using QuavaVex.Services;
using MenuHandling.DialogBoxes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;

namespace ServicesAndManagers
{
    public class StartUpDialogsManager : SingletonMonoBehaviour<StartUpDialogsManager>
    {
        [SerializeField] private LocalizedString dontShowAgainToggleText;
        [SerializeField] private LocalizedString photosensitivityWarningTitle;
        [SerializeField] private LocalizedString photosensitivityWarningHeader;
        [SerializeField] private LocalizedString photosensitivityWarningText;
        
        /// <summary>
        /// Matched as a substring of each blob URI, and the first matching blob is used.
        /// </summary>
        private readonly string _voucherFileName = "VoucherInformation";
        /// <summary>
        /// Null when offline, or when the text blob is missing or fails to download.
        /// </summary>
        private VoucherInfo _voucherInfo;
        private Sprite _voucherIcon;
        
        
        private void Start()
        {
            StartCoroutine(CO_PhotosensitivityDialog());
            StartCoroutine(CO_VoucherDialog());
        }

        private IEnumerator CO_PhotosensitivityDialog()
        {
            // Both flags must be set to skip. The don't-show-again flag alone, without a recorded
            // Ok, still shows the warning.
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain) && SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
            {
                yield break;
            }
            
            DialogBoxHandler.SpawnSaveShowAgainConfirmationDialog(photosensitivityWarningTitle.GetLocalizedString(), photosensitivityWarningHeader.GetLocalizedString(), photosensitivityWarningText.GetLocalizedString(),
                dontShowAgainToggleText, RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain, "Ok", () =>
                {
                    // Acceptance is stored only from the Ok callback.
                    SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
                }, DialogBoxQueuePriority.PhotosensitivityWarning);
        }
        
        public void SpawnPhotoSensitivityConfirmationDialog()
        {
            DialogBoxHandler.SpawnConfirmationDialogWithHeader(photosensitivityWarningTitle.GetLocalizedString(), photosensitivityWarningHeader.GetLocalizedString(), photosensitivityWarningText.GetLocalizedString(), "Ok", DialogBoxQueuePriority.Default);
        }

        private IEnumerator CO_VoucherDialog()
        {
            // This coroutine runs only from Start, so starting offline leaves _voucherInfo null
            // for the whole session.
            if (!InternetConnectionService.IsConnectedToInternet)
            {
                yield break;
            }
            
            yield return CoroutineHandler.StartCoroutineExternal(CO_GetTextStringsFromOnlineFile());

            // Also guards CO_GetLogoOnline, which dereferences _voucherInfo without checking it.
            if (_voucherInfo == null)
            {
                yield break;
            }

            // The icon is loaded before the show checks, so it is fetched even when the dialog is
            // then suppressed.
            yield return CoroutineHandler.StartCoroutineExternal(CO_GetLogoOnline());
            
            if (!_voucherInfo.ShowVoucherDialog)
            {
                yield break;
            }

            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.VoucherDontShowAgain))
            {
                yield break;
            }
            
            DialogBoxHandler.SpawnVoucherDialog(_voucherIcon, _voucherInfo.VoucherTitle, _voucherInfo.VoucherHeader, _voucherInfo.VoucherText, _voucherInfo.VoucherLink, dontShowAgainToggleText, RaceHubSettingsBool.VoucherDontShowAgain, _voucherInfo.VoucherCancelButtonText, _voucherInfo.VoucherOkButtonText, null, null, DialogBoxQueuePriority.VoucherDialog);
        }

        /// <summary>
        /// Returns the voucher link from storage, it can be null if no connection
        /// </summary>
        /// <returns></returns>
        public string GetVoucherLink()
        {
            return _voucherInfo?.VoucherLink;
        }

        /// <summary>
        /// Downloads the first blob matching _voucherFileName as text and parses it into
        /// VoucherInfo. A missing blob or a failed download is reported through ErrorInformer and
        /// leaves _voucherInfo unchanged.
        /// </summary>
        private IEnumerator CO_GetTextStringsFromOnlineFile()
        {
            var textInfoBlob = AzureConnectionManager.GetAllBlobsInRaceHubContainer().FirstOrDefault(x => x.Uri.AbsoluteUri.Contains(_voucherFileName)) as Microsoft.Azure.Storage.Blob.CloudBlockBlob;

            if (textInfoBlob == null)
            {
                ErrorInformer.AddErrorMessage("VoucherInfoPage Doesn't exist");
                yield break;
            }

            var downloadTextTask = textInfoBlob.DownloadTextAsync();

            // Polls once per frame so the download does not block the main thread.
            yield return new WaitUntil(() => downloadTextTask.IsCompleted);

            if (downloadTextTask.Exception != null)
            {
                ErrorInformer.AddErrorMessage("Failed to download Voucher info");
                yield break;
            }

            var voucherInfo = JsonConvert.DeserializeObject<VoucherInfo>(downloadTextTask.Result);
            _voucherInfo = voucherInfo;
        }

        /// <summary>
        /// Finds the icon blob by name the same way as the text file, downloads it into memory and
        /// turns the bytes into a sprite. A missing name, a missing blob or a failed download
        /// leaves _voucherIcon null without any error message.
        /// </summary>
        IEnumerator CO_GetLogoOnline()
        {
            if (_voucherInfo.VoucherIconName == null)
            {
                yield break;
            }

            var blob = AzureConnectionManager.GetAllBlobsInRaceHubContainer().FirstOrDefault(x => x.Uri.AbsoluteUri.Contains(_voucherInfo.VoucherIconName)) as Microsoft.Azure.Storage.Blob.CloudBlockBlob;

            if (blob == null)
            {
                yield break;
            }

            using (var memoryStream = new MemoryStream())
            {
                var downloadTask = blob.DownloadToStreamAsync(memoryStream);

                yield return new WaitUntil(() => downloadTask.IsCompleted);

                if (downloadTask.Exception != null)
                {
                    yield break;
                }

                // LoadImage resizes this 2x2 texture to the decoded image, so the sprite rect
                // below gets the real size.
                var tex = new Texture2D(2, 2);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.Apply(false, false);
                tex.LoadImage(memoryStream.ToArray());

                _voucherIcon = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
            }
        }

        /// <summary>
        /// Returns if the Voucher Dialog is available to show
        /// </summary>
        /// <returns></returns>
        public bool VoucherDialogAvailable()
        {
            return _voucherInfo?.ShowVoucherDialog ?? false;
        }
    }

    /// <summary>
    /// Json.NET fills each field from the JSON property of the same name, and absent properties
    /// stay false or null.
    /// </summary>
    public class VoucherInfo
    {
        public bool ShowVoucherDialog;
        public string VoucherTitle;
        public string VoucherHeader;
        public string VoucherText;
        public string VoucherLink;
        public string VoucherOkButtonText;
        public string VoucherCancelButtonText;
        public string VoucherIconName;
    }
}
