/*
 * Drives the running program's UI the way a user would. Buttons are clicked through their onClick
 * events, keys are pressed through the Input System keyboard, and window focus is set through
 * User32.Window.Foreground. Engine.Step advances frames so each change takes effect before it is
 * checked. The dropdown tests open and answer dialogs; the others check the debug shortcut, the
 * frame rate and canvas in the background, the version hotkeys, and a setting carried across two
 * starts. Every test that puts the window in the background sets it back to the foreground in
 * finally.
 */
using System.Collections.Generic;
using System.Linq;
using MenuHandling.DialogBoxes;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WindowsNative;
using Xunit;
using Clipboard = System.Windows.Forms.Clipboard;
using Object = UnityEngine.Object;

namespace Tests
{
    public class InputTests
    {
        /// <summary>
        /// Searches inactive objects too, and throws unless exactly one transform has the name.
        /// </summary>
        private static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).Single(t => t.name == name).gameObject;

        /// <summary>
        /// Item labels in buttonIndex order, hidden items included, so the list does not depend on
        /// whether the selector is open.
        /// </summary>
        private static string[] Items(DropDownMenuHandler dropdown) => dropdown.dropDownItemSelector.GetComponentsInChildren<DropDownMenuItem>(true)
            .OrderBy(item => item.buttonIndex).Select(item => item.menuItemTextString).ToArray();

        /// <summary>The dialog on screen, if any.</summary>
        private static Transform Dialog()
        {
            // Two frames let a dialog opened by the last click appear; SingleOrDefault returns
            // null when none is active and throws if two are.
            Engine.Step(2);
            Transform dialogs = DialogBoxHandler.Instance.dialogBoxConfirmationSpawnLocation;
            return Enumerable.Range(0, dialogs.childCount).Select(dialogs.GetChild).SingleOrDefault(t => t.gameObject.activeSelf);
        }

        private static void Press(Transform dialog, string button)
        {
            // Buttons are matched on their exact label text, which is why some dialogs are pressed
            // with "OK" and another with "Ok".
            dialog.GetComponentsInChildren<Button>().Single(b => b.GetComponent<ButtonSerializedValues>().buttonText.text == button).onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>Types the answer into the text-enter dialog on screen and presses its OK button.</summary>
        private static void Answer(string text)
        {
            Transform dialog = Dialog();
            dialog.GetComponentInChildren<TMP_InputField>().text = text;
            Press(dialog, "OK");
        }

        private static DropDownMenuHandler ShowTestDropdown()
        {
            // Clicks the dev playground button, then waits two frames so the test dropdown exists
            // before it is looked up.
            Named("ButtonDevPlaygroundDropdown").GetComponent<Button>().onClick.Invoke();
            Engine.Step(2);
            return Named("TestDropdown").GetComponent<DropDownMenuHandler>();
        }

        private static void Tap(Key key)
        {
            // One frame passes between press and release so the Input System sees the key down in
            // that frame.
            Keyboard.current.Press(key);
            Engine.Step();
            Keyboard.current.Release(key);
        }

        [Fact]
        public void DropdownAddsRenamesAndTrashesAnItemThroughItsDialogs()
        {
            using (new ProgramRun())
            {
                var dropdown = ShowTestDropdown();
                // The test dropdown starts with four uneditable and four editable items.
                Assert.Equal(new[] { "Uneditable 1", "Uneditable 2", "Uneditable 3", "Uneditable 4", "Editable 1", "Editable 2", "Editable 3", "Editable 4" }, Items(dropdown));
                var open = dropdown.transform.Find("DropDownButton").GetComponent<Button>();
                Assert.False(dropdown.dropDownItemSelector.gameObject.activeSelf);
                // The dropdown button toggles the item list: the first click shows it and the
                // second hides it.
                open.onClick.Invoke();
                Assert.True(dropdown.dropDownItemSelector.gameObject.activeSelf);
                open.onClick.Invoke();
                Assert.False(dropdown.dropDownItemSelector.gameObject.activeSelf);
                var log = new List<string>();
                // Each callback writes to log, so the order and indices of the calls can be
                // checked at the end.
                dropdown.AddDropdownActionsAll(i => log.Add("selected " + i), i => log.Add("trashed " + i), (i, name) => log.Add("renamed " + i + " " + name), name => log.Add("added " + name));

                dropdown.dropDownAddButton.onClick.Invoke();
                Answer("Mine");
                Assert.Equal("Mine", Items(dropdown).Last());
                // Selecting the new item makes it current, which is the item the edit and trash
                // buttons act on.
                dropdown.dropDownItemSelector.GetComponentsInChildren<DropDownMenuItem>(true).Single(item => item.menuItemTextString == "Mine").button.onClick.Invoke();
                Assert.Equal("Mine", dropdown.currentMenuItemText.text);

                dropdown.dropDownEditButton.onClick.Invoke();
                Answer("Renamed");
                Assert.Equal("Renamed", dropdown.currentMenuItemText.text);
                Assert.Equal("Renamed", Items(dropdown).Last());

                dropdown.dropDownTrashButton.onClick.Invoke();
                // Trashing needs one more frame before the item count drops back to 8.
                Engine.Step();
                Assert.Equal(8, Items(dropdown).Length);
                // Index 8 is the ninth item counted from 0, the one just added.
                Assert.Equal(new[] { "added Mine", "selected 8", "renamed 8 Renamed", "trashed 8" }, log);
            }
        }

        [Fact]
        public void DropdownKeepsUneditableItemsLimitsAddsAndAllowsARenameAfterACancelledOne()
        {
            using (new ProgramRun())
            {
                var dropdown = ShowTestDropdown();
                Assert.Equal("Uneditable 1", dropdown.GetSelectedItemName());
                // The first item is uneditable, so edit opens no dialog and trash removes nothing.
                dropdown.dropDownEditButton.onClick.Invoke();
                Assert.Null(Dialog());
                dropdown.dropDownTrashButton.onClick.Invoke();
                Engine.Step();
                Assert.Equal(8, Items(dropdown).Length);

                dropdown.dropDownAddButton.onClick.Invoke();
                Answer("Ninth");
                dropdown.dropDownAddButton.onClick.Invoke();
                Answer("Tenth");
                Assert.Equal(10, Items(dropdown).Length);
                // A third add past 10 items shows a message with no input field, and pressing Ok
                // leaves the count at 10.
                dropdown.dropDownAddButton.onClick.Invoke();
                Transform tooMany = Dialog();
                Assert.Null(tooMany.GetComponentInChildren<TMP_InputField>());
                Press(tooMany, "Ok");
                Assert.Equal(10, Items(dropdown).Length);

                // Index 9 is "Tenth"; cancelling the first rename must not stop the second one
                // from working.
                dropdown.SelectDropDownMenuItem(9);
                dropdown.dropDownEditButton.onClick.Invoke();
                Press(Dialog(), "Cancel");
                dropdown.dropDownEditButton.onClick.Invoke();
                Answer("Last");
                Assert.Equal("Last", Items(dropdown).Last());
            }
        }

        [Fact]
        public void CtrlDownSelectsTheNextItemOfADropdownWithoutALimit()
        {
            var pedals = new QuavaVex.Services.USBHandler.FakePedals("INPUTIDLE01");
            using (new ProgramRun())
            {
                User32.Window.Foreground = true;
                pedals.Plug();
                try
                {
                    var ledButton = Named("LeftButtonLEDCONFIG");
                    // The LED config button activates only once the pedals are connected; the
                    // message separates a connection failure from a UI failure.
                    Assert.True(ProgramRun.Until(() => ledButton.GetComponent<LeftPanelButton>().activated, 1000), "the pedals did not connect");
                    ledButton.GetComponent<Button>().onClick.Invoke();
                    Engine.Step(2);
                    Named("ButtonledMediatorIdleMode").GetComponent<Button>().onClick.Invoke();
                    Engine.Step(2);
                    var idle = Named("IdleDropdown").GetComponent<DropDownMenuHandler>();
                    // A maxMenuItems of 0 marks this dropdown as having no item limit.
                    Assert.Equal(0, idle.maxMenuItems);
                    var items = idle.dropDownItemSelector.GetComponentsInChildren<DropDownMenuItem>(true).OrderBy(item => item.buttonIndex).ToArray();
                    // Selecting item 0 first gives Ctrl+Down a known starting point, so item 1 is
                    // the expected result.
                    items[0].button.onClick.Invoke();
                    Engine.Step(2);

                    Keyboard.current.Press(Key.LeftCtrl);
                    Tap(Key.DownArrow);
                    Keyboard.current.Release(Key.LeftCtrl);
                    Engine.Step(2);
                    Assert.Equal(items[1].menuItemText.text, idle.currentMenuItemText.text);
                }
                finally
                {
                    // Unplugs the pedals and waits for the device list to empty, so the next test
                    // starts with no device connected.
                    pedals.Unplug();
                    ProgramRun.Until(() => QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }

        [Fact]
        public void VersionLabelShowsTheVersionWhileF11CopiesItAndF12TheBuildNumber()
        {
            using (new ProgramRun())
            {
                var label = Object.FindObjectOfType<GetSWVersion>().versionLabel;
                // The label shows three version parts, F11 copies all four, and F12 copies only
                // the last.
                Assert.Equal("1.0.0", label.text);

                // Seeding the clipboard makes sure a stale text cannot pass either check.
                Clipboard.SetText("nothing");
                Tap(Key.F11);
                Assert.Equal("1.0.0.1", Clipboard.GetText());
                Tap(Key.F12);
                Assert.Equal("1", Clipboard.GetText());
            }
        }

        /// <summary>Holds Ctrl+Alt+C for two frames, then lets go.</summary>
        private static void HoldCtrlAltC()
        {
            Keyboard.current.Press(Key.LeftCtrl);
            Keyboard.current.Press(Key.LeftAlt);
            Keyboard.current.Press(Key.C);
            // The keys stay down for two frames; a shortcut that fired every frame would toggle
            // twice and leave the menu as it was.
            Engine.Step(2);
            Keyboard.current.Release(Key.C);
            Keyboard.current.Release(Key.LeftAlt);
            Keyboard.current.Release(Key.LeftCtrl);
            Engine.Step();
        }

        [Fact]
        public void ShortcutFiresOncePerPressAndNotWhileTheWindowIsInTheBackground()
        {
            try
            {
                using (new ProgramRun())
                {
                    FPSTarget.Instance.graphicsModeChangeNotAllowedTime = 0;
                    var debugMenu = Named("debugMenu");
                    HoldCtrlAltC();
                    Assert.True(debugMenu.activeSelf);

                    User32.Window.Foreground = false;
                    Assert.True(Engine.StepUntil(() => Application.targetFrameRate == FPSTarget.TargetLow, 10));
                    HoldCtrlAltC();
                    // In the background the shortcut is ignored, so the menu opened by the first
                    // press stays open.
                    Assert.True(debugMenu.activeSelf);

                    User32.Window.Foreground = true;
                    Assert.True(Engine.StepUntil(() => Application.targetFrameRate == FPSTarget.Target, 10));
                    HoldCtrlAltC();
                    // Back in the foreground the same shortcut closes the menu.
                    Assert.False(debugMenu.activeSelf);
                }
            }
            finally
            {
                User32.Window.Foreground = true;
            }
        }

        [Fact]
        public void LosingFocusLowersTheFrameRateAndHidesTheCanvasUntilFocusReturns()
        {
            try
            {
                using (new ProgramRun())
                {
                    FPSTarget.Instance.graphicsModeChangeNotAllowedTime = 0;
                    var canvas = Named("Canvas").GetComponent<Canvas>();
                    Assert.True(Engine.StepUntil(() => Application.targetFrameRate == FPSTarget.Target, 5));

                    User32.Window.Foreground = false;
                    // In the background the frame rate drops to TargetLow and the canvas is
                    // disabled; both return when focus does.
                    Assert.True(Engine.StepUntil(() => Application.targetFrameRate == FPSTarget.TargetLow && !canvas.enabled, 10));

                    User32.Window.Foreground = true;
                    Assert.True(Engine.StepUntil(() => Application.targetFrameRate == FPSTarget.Target && canvas.enabled, 10));
                }
            }
            finally
            {
                User32.Window.Foreground = true;
            }
        }

        [Fact]
        public void DisabledOptimizationsKeepTheFrameRateInTheBackgroundUntilRHOTurnsThemOn()
        {
            try
            {
                using (new ProgramRun())
                {
                    // The first run only saves the setting, so the second start has to read it
                    // back.
                    SettingsManager.SetBoolSetting(RaceHubSettingsBool.DisableOptimizations, true);
                }
                using (new ProgramRun())
                {
                    FPSTarget.Instance.graphicsModeChangeNotAllowedTime = 0;
                    User32.Window.Foreground = false;
                    // After five frames in the background the frame rate is still Target while
                    // optimizations are disabled.
                    Engine.Step(5);
                    Assert.Equal(FPSTarget.Target, Application.targetFrameRate);

                    // Holding R and H while tapping O turns the setting off at once, and the frame
                    // rate then drops to TargetLow.
                    Keyboard.current.Press(Key.R);
                    Keyboard.current.Press(Key.H);
                    Tap(Key.O);
                    Keyboard.current.Release(Key.H);
                    Keyboard.current.Release(Key.R);
                    Assert.False(SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableOptimizations));
                    Assert.True(Engine.StepUntil(() => Application.targetFrameRate == FPSTarget.TargetLow, 10));
                }
            }
            finally
            {
                User32.Window.Foreground = true;
                // A separate run clears the setting, even after a failed assertion, so later
                // starts have optimizations on.
                using (new ProgramRun())
                {
                    SettingsManager.SetBoolSetting(RaceHubSettingsBool.DisableOptimizations, false);
                }
            }
        }
    }
}
