/*
 * Exercises the program's system-tray behaviour, the photosensitivity warning's remembered answer
 * and an offline start, each inside a ProgramRun that starts the program and ends it when
 * disposed. Tray commands are fired through Click, which finds a context-menu item by its exact
 * text. Dialogs are found as the direct children of the dialog spawn location. The warning test
 * chains three runs after deleting the settings file, so each run starts from what the previous
 * one saved.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.UI;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowsNative;
using Xunit;
using NotifyIcon = System.Windows.NotifyIcon;
using Object = UnityEngine.Object;

namespace Tests
{
    public class TrayTests
    {
        private const string WarningTitle = "Photosensitivity warning";

        /// <summary>
        /// Single throws when no item, or more than one, carries the text, so a renamed menu entry
        /// fails here.
        /// </summary>
        private static void Click(string item) => NotifyIcon.Current.ContextMenuStrip.Items.Single(i => i.Text == item).PerformClick();

        /// <summary>
        /// Only direct children of the spawn location count as dialogs, inactive ones included, so
        /// frames nested inside a dialog are not counted again.
        /// </summary>
        private static UIBuilderFrame[] Dialogs() => DialogBoxHandler.Instance.dialogBoxConfirmationSpawnLocation.GetComponentsInChildren<UIBuilderFrame>(true)
            .Where(f => f.transform.parent == DialogBoxHandler.Instance.dialogBoxConfirmationSpawnLocation).ToArray();

        /// <summary>
        /// The warning is recognised by its first text equalling the title. SingleOrDefault gives
        /// null when no dialog matches and throws if two do.
        /// </summary>
        private static UIBuilderFrame Warning() => Dialogs().SingleOrDefault(f => f.GetComponentsInChildren<TextMeshProUGUI>(true).First().text == WarningTitle);

        [Fact]
        public void TrayMenuShowsCentresOpensSettingsAndLinksAndExits()
        {
            using (new ProgramRun())
            {
                // With HideWhenMinimized still off, minimising leaves the window visible and shows
                // no tray icon.
                RaceHubWindowHandler.MinimizeWindow();
                Engine.Step();
                Assert.True(User32.Window.Visible);
                Assert.False(NotifyIcon.Current.Visible);

                // Switching the setting on while the window is already minimised takes effect
                // after one step: the window hides and the icon appears.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.HideWhenMinimized, true);
                Engine.Step();
                Assert.False(User32.Window.Visible);
                Assert.True(NotifyIcon.Current.Visible);
                // Show RaceHub restores the window to the foreground and removes the icon again.
                Click("Show RaceHub");
                Assert.True(User32.Window.Visible && !User32.Window.Minimized && User32.Window.Foreground);
                Assert.False(NotifyIcon.Current.Visible);

                RaceHubWindowHandler.MinimizeWindow();
                Engine.Step();
                // The Settings item both restores the window and opens the settings panel on its
                // General page.
                Click("Settings");
                Assert.Equal((int)ContentPanelType.SETTINGS, ContentPanelHandler.Instance.CurrentPanel);
                Assert.True(Object.FindObjectsOfType<Transform>(true).Single(t => t.name == "PanelSettingsGeneral").gameObject.activeInHierarchy);
                Assert.True(User32.Window.Visible && !User32.Window.Minimized);
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.HideWhenMinimized, false);

                // The window is moved to 0 first, so the 810 read afterwards can only come from
                // the centre command.
                User32.Window.X = 0;
                Click("Center RaceHub (Ctrl+Alt+R)");
                Assert.Equal(810, User32.Window.X);
                Click("Support");
                // Both link items are checked through the URL the program opened last.
                Assert.Equal(LaunchURLUtil.websiteSupport, Application.lastOpenedURL);
                Click("Store");
                Assert.Equal(LaunchURLUtil.websiteStore, Application.lastOpenedURL);
                Click("Exit RaceHub");
                Assert.True(ApplicationQuitManager.IsQuitting);
            }
        }

        [Fact]
        public void PhotosensitivityWarningShowsUntilAcceptedWithDontShowAgain()
        {
            // Deleting the settings file removes any stored answer, so the first run must show the
            // warning.
            File.Delete(ProgramRun.SettingsFile);
            using (new ProgramRun(warningAnswered: false))
            {
                // Ok without the toggle: shown again at the next start.
                Assert.True(Warning().gameObject.activeSelf);
                Warning().GetComponentsInChildren<ButtonSerializedValues>().Single(b => b.buttonText.text == "Ok").GetComponent<Button>().onClick.Invoke();
                // Two steps after Ok let the answer be handled before the run ends.
                Engine.Step(2);
            }
            using (new ProgramRun(warningAnswered: false))
            {
                Assert.True(Warning().gameObject.activeSelf);
                // The don't-show-again toggle is switched before Ok is pressed; after that, the
                // third run shows no warning.
                Warning().GetComponentInChildren<ToggleButtonHandler>().button.onClick.Invoke();
                Warning().GetComponentsInChildren<ButtonSerializedValues>().Single(b => b.buttonText.text == "Ok").GetComponent<Button>().onClick.Invoke();
                Engine.Step(2);
            }
            using (new ProgramRun(warningAnswered: false))
            {
                Assert.Null(Warning());
            }
        }

        [Fact]
        public void ProgramStartsOfflineAndTheUpdateServiceStillInitializes()
        {
            using (new ProgramRun())
            {
                // Polls with an engine step and a 10 ms sleep until the update service reports
                // that it is initialised. It gives up after 60 seconds, so a failure shows up in
                // the assertion below instead of hanging.
                var watch = Stopwatch.StartNew();
                while (!SoftwareUpdateManager.SoftwareUpdateServiceInitialized && watch.Elapsed.TotalSeconds < 60)
                {
                    Engine.Step();
                    Thread.Sleep(10);
                }
                Assert.True(SoftwareUpdateManager.SoftwareUpdateServiceInitialized);
                // After an offline start there is no connection, the update state stays Unknown
                // and no voucher is offered.
                Assert.False(InternetConnectionService.IsConnectedToInternet);
                Assert.Equal(UpdateState.Unknown, SoftwareUpdateService.SoftwareUpdateState);
                Assert.False(StartUpDialogsManager.Instance.VoucherDialogAvailable());
                // Five more steps with no dialog present show that neither an update dialog nor a
                // voucher dialog is raised offline.
                Engine.Step(5);
                Assert.Empty(Dialogs());
            }
        }
    }
}
