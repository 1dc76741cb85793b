using System.IO;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        private const string TrayIconFile = "RaceHub.ico";

        /// <summary>
        /// The window handler with the tray icon (a placeholder icon file where the art is
        /// missing), the start-up dialogs, the cloud storage connection and the software update
        /// service with its loading screen.
        /// </summary>
        private static void BuildTray(GameObject services, GameObject canvas)
        {
            // Runs before the handler is given the name, so the file exists by the time the
            // handler is set up.
            PlaceholderIcon(Path.Combine(Application.streamingAssetsPath, TrayIconFile));
            // The handler gets the bare file name, not the path built above.
            Set(AddObject<RaceHubWindowHandler>("RaceHubWindowHandler", canvas.transform), "trayIconFile", TrayIconFile);

            var dialogs = Add<StartUpDialogsManager>(services);
            Set(dialogs, "dontShowAgainToggleText", new LocalizedString("UI", "Don't show again"));
            Set(dialogs, "photosensitivityWarningTitle", new LocalizedString("UI", "Photosensitivity warning"));
            Set(dialogs, "photosensitivityWarningHeader", new LocalizedString("UI", "Flashing lights"));
            Set(dialogs, "photosensitivityWarningText", new LocalizedString("UI", "The devices' LEDs and display can flash."));

            Add<AzureConnectionManager>(services);
            var update = services.AddComponent<SoftwareUpdateManager>();
            Set(update, "contentPanelHandler", canvas.GetComponentInChildren<ContentPanelHandler>(true));
            Add<SoftwareUpdateManager>(services);
            // Each pair is a field of SoftwareUpdateManager and the English text of its string in
            // the UI table.
            foreach (var (field, text) in UpdateTexts)
            {
                Set(update, field, new LocalizedString("UI", text));
            }
            AddObject<UpdateUIHandler>("UpdateUI", canvas.transform);
        }

        /// <summary>The software update manager's texts; {0} is the device type where it is given one.</summary>
        private static readonly (string, string)[] UpdateTexts =
        {
            ("firmwareUnsupportedOldTitle", "{0}: firmware too old"),
            ("firmwareUnsupportedOldText", "The firmware of your {0} is too old for this version. Update it now?"),
            ("firmwareUnsupportedOldNotUpdatableText", "The firmware of your {0} is too old for this version and cannot be updated from here."),
            ("firmwareUnsupportedNewTitle", "{0}: firmware too new"),
            ("firmwareUnsupportedNewText", "The firmware of your {0} is newer than this version knows. Please update RaceHub."),
            ("firmwareUpdateOkButtonText", "Update {0}"),
            ("firmwareUpdateCancelButtonText", "Not now"),
            ("firmwareNewUpdateAvailableText", "New firmware available"),
            ("firmwareUpdateTitle", "{0}: firmware update"),
            ("firmwareUpdateDialogText", "New firmware is available for your {0}. Update it now?"),
            ("bootloaderDeviceDialogTitle", "{0} in bootloader mode"),
            ("bootloaderDeviceDialogText", "Your {0} is in bootloader mode. Install its firmware now?"),
            ("bootloaderDeviceUnupdateableTitle", "{0} in bootloader mode"),
            ("bootloaderDeviceUnupdateableText", "Your {0} is in bootloader mode and cannot be updated from here."),
            ("firmwareUpdateDataInputLockerText", "Restoring the data of your {0}"),
            ("firmwareUpdateDataErrorDialogText", "The data of your {0} could not be restored."),
            ("firmwareUpdateDataErrorDialogTitle", "Restore failed"),
            ("softwareUpdateDialogTitle", "RaceHub update available"),
            ("softwareUpdateDialogText", "A new version of RaceHub is available. Download it now?"),
            ("softwareUpdateOkButtonText", "Download"),
            ("softwareUpdateCancelButtonText", "Later"),
            ("softwareUpdateReadyButtonText", "Install update"),
            ("softwareUpdateDownloading", "Downloading"),
            ("softwareUpdateReadyDialogTitle", "Update downloaded"),
            ("softwareUpdateReadyDialogText", "The update is ready. Install it now? RaceHub will close."),
            ("softwareUpdateReadyOkButtonText", "Install"),
            ("softwareUpdateReadyCancelButtonText", "Cancel"),
            ("softwareDownloadFailedTitle", "Download failed"),
            ("softwareDownloadFailedText", "The update could not be downloaded.")
        };

        /// <summary>A blank 16x16 icon (32-bit, one image), written once.</summary>
        private static void PlaceholderIcon(string path)
        {
            // An existing file, whether real art or an earlier placeholder, is never overwritten.
            if (File.Exists(path))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // pixels is 16 x 16 x 4 = 1024 bytes of BGRA. mask is one bit a pixel with each
            // 16-pixel row padded to 4 bytes, so 16 x 4 = 64.
            const int size = 16, pixels = size * size * 4, mask = size * 4;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // ICONDIR: reserved 0, type 1 (icon), one image.
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)1);
                // ICONDIRENTRY: width and height 16 (a 0 byte would mean 256), then the palette
                // count and reserved byte, both 0.
                writer.Write((byte)size);
                writer.Write((byte)size);
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)32);
                // Image bytes: 40 + 1024 + 64 = 1128.
                writer.Write(40 + pixels + mask);
                // The image starts at 22, after the 6-byte directory and the 16-byte entry.
                writer.Write(22);
                writer.Write(40);
                writer.Write(size);
                // The BITMAPINFOHEADER height counts the colour image and the AND mask together,
                // so it is 32 for a 16-pixel icon.
                writer.Write(size * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                // No compression, then the image size. The 16 zero bytes are the resolution and
                // colour counts.
                writer.Write(0);
                writer.Write(pixels + mask);
                writer.Write(new byte[16]);
                // All zero: every pixel is black with alpha 0, and the mask is clear, so the icon
                // is fully transparent.
                writer.Write(new byte[pixels + mask]);
            }
        }
    }
}
