/*
 * Checks the running program's update, voucher, firmware-flashing, product-picture and
 * device-upgrade flows. PutBlobsIn fills the storage emulator with the release, voucher and
 * firmware blobs that the Storage-trait tests expect. The byte arrays it uploads are later
 * compared with what was downloaded or flashed. Dialogs are driven through Answer, which polls the
 * spawn location, closes known start-up dialogs standing in the way and presses buttons through
 * Press. WithPedals wraps a test in a ProgramRun with FakePedals connected. Several tests unplug
 * their devices in finally blocks and then wait for the device list to empty, so a failed check
 * does not leave a device connected.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using MenuHandling.DialogBoxes;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Newtonsoft.Json;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.Services.SoftwareUpdate;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowsNative;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class UpdatesTests
    {
        /// <summary>
        /// Byte i is i*7 truncated to a byte, so the pattern repeats every 256 bytes (i = 37 gives
        /// 259, stored as 3). The downloaded installer must equal all 300000 of these bytes.
        /// </summary>
        private static readonly byte[] Installer = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// Each firmware image has its own length and multiplier and is compared with what a
        /// bootloader received at the flashed address.
        /// </summary>
        private static readonly byte[] PedalFirmware = Enumerable.Range(0, 5000).Select(i => (byte)(i * 3)).ToArray();
        private static readonly byte[] WheelbaseFirmware = Enumerable.Range(0, 4000).Select(i => (byte)(i * 5)).ToArray();
        /// <summary>
        /// The lines are uploaded joined by the platform newline, and the update test looks for the
        /// second line in the update dialog.
        /// </summary>
        private static readonly string[] Changelog = { "Faster pedal screen", "New wheel pictures" };
        /// <summary>
        /// Serialised to JSON as the voucher blob. Its texts, icon name and button labels are what
        /// the voucher test finds in the dialog and presses.
        /// </summary>
        private static readonly VoucherInfo Voucher = new VoucherInfo
        {
            ShowVoucherDialog = true, VoucherTitle = "A voucher for you", VoucherHeader = "Ten percent off", VoucherText = "Use the code at the store.",
            VoucherLink = "https://store.invalid/voucher", VoucherOkButtonText = "To the store", VoucherCancelButtonText = "No thanks", VoucherIconName = "VoucherIcon.png"
        };

        /// <summary>Dialogs of every start against the emulator that may stand before the one a test waits for, with the button that closes them.</summary>
        private static readonly (string text, string button)[] Others = { ("RaceHub update available", "Later"), (Voucher.VoucherTitle, Voucher.VoucherCancelButtonText) };

        /// <summary>
        /// The storage emulator's blobs (the release folders, as the start is a release build): a newer program
        /// with its changelog and installer, the voucher with its icon, the pedals' firmware and bootloader, the wheelbase's firmware
        /// (at the fake's version, so only a test's older base is outdated).
        /// </summary>
        public static void PutBlobsIn()
        {
            // Uses the connection string the program itself reads, so the seeding and the program
            // see one storage account.
            var client = CloudStorageAccount.Parse(AzureConnectionManager.AzureConnectionString).CreateCloudBlobClient();
            // Container names come from the release URL bases with the trailing slash removed,
            // because a container reference takes only the name.
            var racehub = client.GetContainerReference(AzureConnectionManager.RACEHUB_URL_BASE_RELEASE.TrimEnd('/'));
            // CreateIfNotExists, together with block-blob uploads that overwrite, lets the seeding
            // run again over an already filled emulator.
            racehub.CreateIfNotExists();
            racehub.GetBlockBlobReference("9.9.0/changelog.txt").UploadText(string.Join(Environment.NewLine, Changelog));
            racehub.GetBlockBlobReference("9.9.0/RaceHubSetup.exe").UploadFromByteArray(Installer, 0, Installer.Length);
            racehub.GetBlockBlobReference("VoucherInformation.json").UploadText(JsonConvert.SerializeObject(Voucher));
            // The PNG is 8 by 4 pixels, and the voucher test uses that size to recognise the icon
            // in the dialog.
            using (var icon = new System.Drawing.Bitmap(8, 4))
            using (var png = new MemoryStream())
            {
                icon.Save(png, ImageFormat.Png);
                // The blob is named after VoucherIconName, the same name the voucher JSON carries.
                racehub.GetBlockBlobReference(Voucher.VoucherIconName).UploadFromByteArray(png.ToArray(), 0, (int)png.Length);
            }
            var firmware = client.GetContainerReference(AzureConnectionManager.FIRMWARE_URL_BASE_RELEASE.TrimEnd('/'));
            firmware.CreateIfNotExists();
            firmware.GetBlockBlobReference("Pedal/2.2.0.bin").UploadFromByteArray(PedalFirmware, 0, PedalFirmware.Length);
            // The bootloader blob holds only a short text.
            firmware.GetBlockBlobReference("Pedal/bootloader/1.0.0.bin").UploadText("bootloader");
            // It is named 1.4.2, the version the wheelbase test expects after flashing a base that
            // reports 1.4.0.
            firmware.GetBlockBlobReference("Wheelbase/1.4.2.bin").UploadFromByteArray(WheelbaseFirmware, 0, WheelbaseFirmware.Length);
        }

        /// <summary>
        /// Searches inactive objects too; Single throws if the name is missing or repeated.
        /// </summary>
        private static Transform Named(string name) => Object.FindObjectsOfType<Transform>(true).Single(t => t.name == name);

        private static IEnumerable<string> Texts(Component frame) => frame.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text);

        /// <summary>
        /// Matches buttons whose ButtonSerializedValues label starts with the given text. A button
        /// without that component yields null, which fails the comparison with true. Single throws
        /// unless exactly one button matches.
        /// </summary>
        private static void Press(Component frame, string button) =>
            frame.GetComponentsInChildren<Button>(true).Single(b => b.GetComponent<ButtonSerializedValues>()?.buttonText.text.StartsWith(button) == true).onClick.Invoke();

        /// <summary>The texts of the dialogs shown or waiting.</summary>
        private static IEnumerable<string> DialogTexts() =>
            Object.FindObjectOfType<DialogBoxHandler>().dialogBoxConfirmationSpawnLocation.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text);

        /// <summary>Waits for the dialog shown with the text (closing the others in its way) and presses its button, if given.</summary>
        private static UIBuilderFrame Answer(string text, string button = null)
        {
            // found is set inside the polling lambda and read only after Until has returned true.
            UIBuilderFrame found = null;
            Assert.True(Until(() =>
            {
                // The handler is looked up again on each poll. Only active frames directly under
                // the spawn location are checked, so dialogs still waiting inactive are passed
                // over.
                Transform dialogs = Object.FindObjectOfType<DialogBoxHandler>().dialogBoxConfirmationSpawnLocation;
                foreach (var frame in dialogs.GetComponentsInChildren<UIBuilderFrame>().Where(f => f.transform.parent == dialogs))
                {
                    // The wanted dialog is matched by substring, while entries in Others must
                    // match a text exactly.
                    if (Texts(frame).Any(t => t.Contains(text)))
                    {
                        found = frame;
                        return true;
                    }
                    // With no match, FirstOrDefault gives the default tuple; its null button
                    // leaves the frame open.
                    var other = Others.FirstOrDefault(o => Texts(frame).Contains(o.text));
                    if (other.button != null)
                        Press(frame, other.button);
                }
                return false;
            }, 1500), "no dialog with " + text);
            // The frame is returned even without a button, so a caller can inspect it, or answer
            // it by calling Answer again.
            if (button != null)
            {
                Press(found, button);
                // Two steps let the press take effect before the caller goes on.
                Engine.Step(2);
            }
            return found;
        }

        /// <summary>
        /// Starts the program, plugs the pedals in and waits until the pedal screen has taken them;
        /// at the end they are unplugged and let go.
        /// </summary>
        private static void WithPedals(FakePedals fake, Action during)
        {
            using (new ProgramRun())
            {
                User32.Window.Foreground = true;
                fake.Plug();
                try
                {
                    // The pedals count as connected once the pedal screen's current pedal carries
                    // their serial number.
                    Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal?.SerialNumber == fake.SerialNumber, 1000), "the pedals did not connect");
                    during();
                }
                finally
                {
                    // Unplugging sits in finally so a failed check still disconnects the pedals;
                    // the wait for an empty device list is not asserted.
                    fake.Unplug();
                    Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }

        [Fact]
        public void TheSteeringWheelShowsItsPictureUntilUnplugged()
        {
            var fake = new FakeSteeringWheel("WHEELPG001");
            using (new ProgramRun())
            {
                var graphics = PanelProductGraphicsHandler.Instance;
                // The first steering-wheel image slot must show the first wheel handler's sprite
                // while the wheel is plugged in, and must hide once it is out.
                Image image = graphics.steeringWheelImageTargets.productImages[0];
                fake.Plug();
                Assert.True(Until(() => image.gameObject.activeSelf && image.sprite == graphics.SteeringWheelProductGraphicsDataHandlers[0].sprite), "the wheel's picture did not show");
                fake.Unplug();
                Assert.True(Until(() => !image.gameObject.activeSelf), "the wheel's picture stayed");
            }
        }

        [Fact]
        public void PedalsTakenByThePedalScreenShowTheirHandlersSpriteUntilUnplugged()
        {
            var fake = new FakePedals("PEDALSPG01");
            WithPedals(fake, () =>
            {
                var graphics = PanelProductGraphicsHandler.Instance;
                Image image = graphics.pedalImageTargets.productImages[0];
                Assert.True(Until(() => image.gameObject.activeSelf), "the pedals' picture did not show");
                // With the clutch connected the pedals show the sprite with the expansion.
                Assert.Same(graphics.pedalProductGraphicsDataHandlers[0].spriteWithExpansion, image.sprite);
                fake.Unplug();
                Assert.True(Until(() => !image.gameObject.activeSelf), "the pedals' picture stayed");
            });
        }
    
        [Fact, Trait("Storage", "Emulator")]
        public void ANewerVersionIsDownloadedUnderTheLoadingScreenAndCancelHidesIt()
        {
            using (new ProgramRun())
            {
                // The update button must appear first. Answer then waits for the update dialog
                // without pressing anything, so its changelog can be checked.
                Assert.True(Until(() => Named("softwareUpdateButton").gameObject.activeSelf, 1500), "no update button");
                var dialog = Answer("RaceHub update available");
                Assert.Contains(Texts(dialog), t => t.Contains(Changelog[1]));
                Press(dialog, "Download");
                // The installer is expected in the Updates folder under the user data path, with
                // the blob's file name.
                string installer = Path.Combine(SoftwareUpdateService.GetWinUserDataPath(), "Updates", "RaceHubSetup.exe");
                Answer("Update downloaded");
                Transform loading = Object.FindObjectOfType<UpdateUIHandler>().transform.Find("loadingUI");
                // The loading UI is still showing while the downloaded dialog is open.
                Assert.True(loading.gameObject.activeSelf);
                Assert.Equal(Installer, File.ReadAllBytes(installer));
                // Answering the same dialog again with Cancel closes it, and the loading screen
                // must then hide.
                Answer("Update downloaded", "Cancel");
                Assert.True(Until(() => !loading.gameObject.activeSelf), "the loading screen stayed");
            }
        }

        [Fact, Trait("Storage", "Emulator")]
        public void TheVoucherDialogShowsItsTextsAndIconOpensItsLinkAndStaysAwayAfterDontShowAgain()
        {
            using (new ProgramRun())
            {
                var dialog = Answer(Voucher.VoucherTitle);
                Assert.Contains(Voucher.VoucherHeader, Texts(dialog));
                Assert.Contains(Voucher.VoucherText, Texts(dialog));
                // The icon is recognised by the 8 by 4 size of the uploaded PNG.
                Assert.Contains(dialog.GetComponentsInChildren<Image>(true), image => image.sprite?.texture.width == 8 && image.sprite.texture.height == 4);
                // The toggle is set before Ok is pressed, so the next run must skip the voucher.
                dialog.GetComponentInChildren<ToggleButtonHandler>(true).SetButtonState(true);
                Press(dialog, Voucher.VoucherOkButtonText);
                Assert.Equal(Voucher.VoucherLink, Application.lastOpenedURL);
            }
            using (new ProgramRun())
            {
                // The second run first waits until the voucher has been read, so its absence after
                // 20 steps shows it was suppressed rather than not yet loaded.
                Assert.True(Until(() => StartUpDialogsManager.Instance.VoucherDialogAvailable()), "the voucher was not read");
                Engine.Step(20);
                Assert.DoesNotContain(Voucher.VoucherTitle, DialogTexts());
            }
        }
    
        [Fact, Trait("Storage", "Emulator")]
        public void OutdatedPedalsAreFlashedOverDfuAndReturnUpToDateWhileTooNewOnesAreOnlyTold()
        {
            var fake = new FakePedals("PEDALSFW01");
            WithPedals(fake, () =>
            {
                Answer("New firmware is available for your", "Update");
                // Success means the pedals come back reporting 2.2.0, the version of the uploaded
                // image.
                Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal?.FirmwareVersion.PresentableString == "2.2.0", 1500), "the pedals did not return updated");
                // The whole uploaded image must sit in the one segment at that address.
                Assert.Equal(PedalFirmware, fake.Bootloader.Segments[0x8008000]);
                // After 50 more steps, no firmware offer may reappear for the now current pedals.
                Engine.Step(50);
                Assert.DoesNotContain(DialogTexts(), t => t.Contains("New firmware is available"));
            });
            // 2.3.0 is above the newest uploaded 2.2.0, so only a notice with Ok is expected, and
            // Bootloader stays null because nothing was flashed.
            var tooNew = new FakePedals("PEDALSFW02") { FirmwareVersion = new Version(2, 3, 0) };
            WithPedals(tooNew, () => Answer("is newer than this version knows", "Ok"));
            Assert.Null(tooNew.Bootloader);
        }

        [Fact, Trait("Storage", "Emulator")]
        public void ADeviceInBootloaderModeIsFlashedButAnUnsafeBootloaderIsLeftAlone()
        {
            // The two bootloaders differ in vendor and product ids and in their strings; only the
            // first is offered an update.
            var bootloader = new FakeDfuBootloader(0x2433, 0xB100, "Pedals - DFU", "Calvelin SimSports", "BOOT000001");
            var unsafeBootloader = new FakeDfuBootloader(0x0483, 0xDF11, "STM32 BOOTLOADER", "STMicroelectronics", "BOOT000002");
            using (new ProgramRun())
            {
                bootloader.Plug();
                Answer("is in bootloader mode. Install", "Update");
                Assert.True(Until(() => bootloader.Segments.ContainsKey(0x8008000)), "the bootloader was not flashed");
                unsafeBootloader.Plug();
                // The condition never holds, so this waits out the whole timeout to give the
                // program time to react to the second bootloader.
                Until(() => false, 150);
                unsafeBootloader.Unplug();
                Assert.DoesNotContain(DialogTexts(), t => t.Contains("bootloader mode"));
                // Nothing may have been written to the second bootloader.
                Assert.Empty(unsafeBootloader.Segments);
            }
        }

        [Fact, Trait("Storage", "Emulator")]
        public void ABootloaderWithNoFirmwareOnlineLeavesTheNextBootloaderItsDialog()
        {
            // No uploaded firmware matches this product id, yet the pedal bootloader plugged in
            // after it must still get its own dialog.
            var unknown = new FakeDfuBootloader(0x2433, 0xB800, "Handbrake / Shifter - DFU", "Calvelin SimSports", "BOOT000003");
            var pedals = new FakeDfuBootloader(0x2433, 0xB100, "Pedals - DFU", "Calvelin SimSports", "BOOT000004");
            using (new ProgramRun())
            {
                unknown.Plug();
                try
                {
                    // Waits out the timeout so the first bootloader is handled before the second
                    // one arrives.
                    Until(() => false, 150);
                    pedals.Plug();
                    Answer("is in bootloader mode. Install", "Not now");
                }
                finally
                {
                    // Both are unplugged in finally, in reverse order of plugging.
                    pedals.Unplug();
                    unknown.Unplug();
                }
            }
        }

        [Fact, Trait("Storage", "Emulator")]
        public void AWheelbasesUserProfilesAreBackedUpAcrossTheFlashAndGoBackWithItsSettings()
        {
            var fake = new FakeWheelbase("WBFWUP0001") { FirmwareVersion = new Version(1, 4, 0) };
            // The last check requires both low bits of this register to be set again after the
            // flash.
            fake.SetRegister(6002, 3);
            using (new ProgramRun())
            {
                // Profile backups are kept in a Backup folder under the wheelbase's default export
                // directory.
                string backups = Path.Combine(XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase), "Backup");
                fake.Plug();
                try
                {
                    Assert.True(Until(() => WheelbaseDataMediator.GetCurrentSimSportsWheelbase()?.Initialized == true, 1000), "the wheelbase did not connect");
                    Answer("New firmware is available for your", "Update");
                    // Right after the update is accepted there is exactly one XML backup.
                    Assert.Single(Directory.GetFiles(backups, "*.xml"));
                    // The flash counts as complete once the base reports 1.4.2, holds three
                    // profiles again and the backup file is gone.
                    Assert.True(Until(() => fake.FirmwareVersion.ToString() == "1.4.2" && fake.Profiles.Count == 3 && !Directory.GetFiles(backups, "*.xml").Any(), 2000), "the profiles did not go back");
                    Assert.Equal(WheelbaseFirmware, fake.Bootloader.Segments[0x90000000]);
                    // The third profile's name must survive the backup and restore.
                    Assert.Equal("My preset", fake.Profiles[2].Name);
                    // Besides the restored bits, the unsaved status bit must be clear, which shows
                    // the restored settings were also saved.
                    Assert.True(Until(() => (fake.Registers[6002] & 3) == 3 && (fake.StatusBits & FakeWheelbase.UnsavedBit) == 0), "the settings did not go back");
                }
                finally
                {
                    fake.Unplug();
                    Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }

        /// <summary>Waits for the settings' upgrade panel to list the target and picks it.</summary>
        private static void PickUpgrade(string target)
        {
            DropDownMenuItem item = null;
            // item is assigned inside the condition. The wait also needs the menu button active
            // before the item is clicked, and SingleOrDefault throws if the target is listed
            // twice.
            Assert.True(Until(() => (item = DeviceUpgradeMediator.Instance.contentPanel.GetComponentsInChildren<DropDownMenuItem>(true)
                .SingleOrDefault(i => i.menuItemText.text == target)) != null && DeviceUpgradeMediator.Instance.menuButton.activeSelf, 1000), "the upgrade panel does not list " + target);
            item.button.onClick.Invoke();
        }

        /// <summary>
        /// Searches every text, inactive ones included, by substring.
        /// </summary>
        private static bool Notified(string text) => Object.FindObjectsOfType<TMP_Text>(true).Any(t => t.text.Contains(text));

        [Fact]
        public void ConfirmingAPedalUpgradeSendsItsOverridesSavesRebootsAndTellsOfItsSuccess()
        {
            var fake = new FakePedals("PEDALSUP01");
            WithPedals(fake, () =>
            {
                PickUpgrade("Default");
                // The save count is taken just before confirming, so the later check proves
                // exactly one save.
                int saves = fake.SaveCount;
                Answer("Upgrade to Default?", "Upgrade");
                Assert.True(Until(() => Notified("upgraded to Default")), "no success notification");
                // Brake variant default, ABS overridden and on, a hydraulic brake, full LEDs.
                Assert.Equal(new byte[] { 0, 1, 1, 1, 1, 2 }, fake.MechOverrides);
                Assert.Equal(saves + 1, fake.SaveCount);
            });
        }

        [Fact]
        public void ConfirmingAWheelbaseUpgradeWritesItsLimitsInTestModeRestartsItAtTheNewTierAndOffersTheRevert()
        {
            var fake = new FakeWheelbase("WBUPGR0001", 0xF303);
            using (new ProgramRun())
            {
                fake.Plug();
                try
                {
                    PickUpgrade("La Prima Plus");
                    Answer("Upgrade to La Prima Plus?", "Upgrade");
                    Assert.True(Until(() => Notified("upgraded to La Prima Plus")), "no success notification");
                    // Torque limits, output power and system control, written in test mode.
                    Assert.Equal(new[] { 12000, 20000, 600, 1 }, new[] { 1030, 1031, 1032, 554 }.Select(r => fake.Registers[r]));
                    Assert.Equal(1, fake.SystemStatus);
                    // Back from its restart, the base reports the new tier; the panel shows it and offers the way back.
                    Assert.True(Until(() => DeviceUpgradeMediator.Instance.contentPanel.GetComponentInChildren<DropDownMenuHandler>(true)?.currentMenuItemText.text == "La Prima Plus"), "the panel does not show La Prima Plus");
                    Assert.Equal(WheelbaseHardwareType.LaPrimaPlus, WheelbaseDataMediator.GetCurrentSimSportsWheelbase().GetWheelbaseHardwareType());
                    // Picking No upgrade offers the revert; Cancel declines it, leaving the base
                    // at the new tier.
                    PickUpgrade("No upgrade");
                    Answer("Revert to La Prima?", "Cancel");
                }
                finally
                {
                    fake.Unplug();
                    Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }
    }
}
