/*
 * Tests that drive the whole program's wheelbase screen through its own buttons, sliders and
 * dialogs while a FakeWheelbase stands plugged in, checking both the UI text and the registers,
 * profiles and LEDs the FakeWheelbase holds. Run owns each test's lifetime: it starts a
 * ProgramRun, plugs the base, waits on Until until the mediator holds an initialized wheelbase,
 * optionally opens the screen, runs the test body and always unplugs afterwards. The helpers Find,
 * Answer, Show and Drag act on live scene objects by their names and let the program step so that
 * UI events reach the base.
 */
using System;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Manager;
using ServicesAndManagers;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class WheelbaseTests
    {
        /// <summary>
        /// Searches inactive objects too; Single throws when no component or more than one carries
        /// the name, so each name used here must be unique in the scene.
        /// </summary>
        private static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>(true).Single(c => c.name == name);

        private static WheelbaseDataMediator Mediator => WheelbaseDataMediator.Instance;

        /// <summary>
        /// Sorted by buttonIndex so that list positions match the indices passed to
        /// SelectDropDownMenuItem and the FakeWheelbase's profile numbers.
        /// </summary>
        private static DropDownMenuItem[] Presets() =>
            Find<DropDownMenuHandler>("WheelbasePresets").GetComponentsInChildren<DropDownMenuItem>(true).OrderBy(i => i.buttonIndex).ToArray();

        /// <summary>Presses the button of the dialog shown last, after entering the text in its input field.</summary>
        private static void Answer(string button, string text = null)
        {
            // Steps first so that a dialog spawned by the preceding click exists, and again
            // afterwards so that the press takes effect before the caller asserts.
            Engine.Step(2);
            Transform dialogs = UnityEngine.Object.FindObjectOfType<MenuHandling.DialogBoxes.DialogBoxHandler>().dialogBoxConfirmationSpawnLocation;
            // The last direct child of the spawn location is the most recently spawned dialog;
            // nested frames are skipped by the parent check.
            var dialog = dialogs.GetComponentsInChildren<UIBuilderFrame>(true).Last(f => f.transform.parent == dialogs);
            if (text != null)
                dialog.GetComponentInChildren<TMP_InputField>(true).text = text;
            // Buttons are matched by their displayed text; a button without ButtonSerializedValues
            // yields null and is never matched, and Single throws if the text is missing or
            // repeated.
            dialog.GetComponentsInChildren<Button>(true).Single(b => b.GetComponent<ButtonSerializedValues>()?.buttonText.text == button).onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>Shows the screen's sub-panel with its menu button.</summary>
        private static void Show(PanelTypes panel)
        {
            Find<Button>("ButtonPanel" + panel).onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>Drags the slider to the value and lets it go.</summary>
        private static void Drag(string slider, float value)
        {
            var handler = Find<SliderHandler>(slider);
            handler.SetSliderValue(value);
            // Setting the value alone is not enough: the pointer-up handler is what sends the
            // value on to the base.
            handler.OnSliderValueChangedPointerUp();
        }

        /// <summary>
        /// Starts the program, plugs in a fake wheelbase and waits until the wheelbase screen's
        /// mediator has taken it; with open, the left panel's wheelbase button opens the screen.
        /// </summary>
        private static void Run(Action<FakeWheelbase, SimSportsWheelbase> during, bool open = true)
        {
            using (new ProgramRun())
            {
                var fake = new FakeWheelbase("WBTEST0001");
                fake.Plug();
                try
                {
                    // A 500 limit here, longer than the default used elsewhere, because connection
                    // needs more time than a UI update.
                    Assert.True(Until(() => WheelbaseDataMediator.GetCurrentSimSportsWheelbase()?.Initialized == true, 500), "the wheelbase did not connect");
                    var wheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();
                    if (open)
                    {
                        Find<LeftPanelButton>("LeftButton" + ContentPanelType.DEVICEWHEELBASE).button.onClick.Invoke();
                        Engine.Step(5);
                    }
                    during(fake, wheelbase);
                }
                finally
                {
                    // The next test starts with the base gone and high torque not turned on at connect.
                    fake.Unplug();
                    // Runs even when the body fails, so the auto-enable setting written by the
                    // high-torque test cannot switch high torque on for the next test.
                    SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, false);
                    // The disconnect wait keeps the next test's ProgramRun from finding this base
                    // still listed.
                    Assert.True(Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500), "the wheelbase did not disconnect");
                }
            }
        }

        [Fact]
        public void ABaseConnectsAndItsScreenShowsItsNameFirmwareStatusAndFaults()
        {
            Run((fake, wheelbase) =>
            {
                Assert.Equal("WBTEST0001", wheelbase.SerialNumber);
                Assert.Equal(wheelbase.GetDeviceUiName(), Mediator.PanelMenuTitleText.text);
                Assert.Equal("Version 1.4.2", Mediator.textFirmwareVersion.text);
                Assert.True(Until(() => Mediator.leftPanelStatusText.text == "Low torque"));

                // Setting the standby bit makes the status read "Standby" and adds
                // SERVO_STANDBY_BIT to the warnings; motor fault value 2 adds
                // FLT_PSTAGE_FORCED_OFF beside it.
                fake.StatusBits |= FakeWheelbase.StandbyBit;
                Assert.True(Until(() => Mediator.leftPanelStatusText.text == "Standby"), Mediator.leftPanelStatusText.text);
                Func<string> warnings = () => Mediator.warningUIHandler.GetComponentInChildren<TMP_Text>(true).text;
                fake.MotorFaults = 2;
                Assert.True(Until(() => warnings().Contains("SERVO_STANDBY_BIT") && warnings().Contains("FLT_PSTAGE_FORCED_OFF")), warnings());
                fake.StatusBits &= ~FakeWheelbase.StandbyBit;
                fake.MotorFaults = 1;
                // Exact equality checks that clearing the bit and setting fault 1 also removes the
                // earlier warnings rather than adding to them.
                Assert.True(Until(() => warnings() == "FLT_FOLLOWERROR"), warnings());
            });
        }
    
        [Fact]
        public void PresetsAreListedSelectedRenamedCopiedDeletedAndMadeDefaultOnTheBase()
        {
            Run((fake, wheelbase) =>
            {
                // The base starts with three presets, and only the third, the active one, can be
                // edited.
                Assert.Equal(new[] { "Comfort", "Race", "My preset" }, Presets().Select(i => i.menuItemTextString));
                Assert.Equal(new[] { false, false, true }, Presets().Select(i => i.canEdit));

                Find<DropDownMenuHandler>("WheelbasePresets").dropDownEditButton.onClick.Invoke();
                // Renaming acts on the active preset, index 2, and is written through to the base.
                Answer("OK", "Wet");
                Assert.True(Until(() => fake.Profiles[2].Name == "Wet"));
                Find<Button>("ButtonSaveAs").onClick.Invoke();
                Answer("OK", "Dry");
                // Save-as adds a fourth preset, makes it active on the base and grows the
                // drop-down to match.
                Assert.True(Until(() => fake.ProfileCount == 4 && fake.Profiles[3].Name == "Dry" && fake.ActiveProfile == 3 && Presets().Length == 4));
                Find<DropDownMenuHandler>("WheelbasePresets").dropDownTrashButton.onClick.Invoke();
                // Trash deletes the active preset, here the one just saved, bringing both counts
                // back to three.
                Assert.True(Until(() => fake.ProfileCount == 3 && Presets().Length == 3));

                Find<DropDownMenuHandler>("WheelbasePresets").SelectDropDownMenuItem(1);
                Assert.True(Until(() => fake.ActiveProfile == 1 && wheelbase.CurrentProfile == 1));
                Show(PanelTypes.WheelbaseTorque);
                Find<RadioButtonHandler>("DefaultPresetRadio").button.onClick.Invoke();
                // The default radio sits on the torque sub-panel and makes the selected preset,
                // index 1, the base's default.
                Assert.True(Until(() => fake.DefaultProfile == 1));
            });
        }

        [Fact]
        public void TheMaxAngleSliderSendsTheProfileWhichSaveStoresAndResetReloads()
        {
            Run((fake, wheelbase) =>
            {
                Drag("Slideraddr_max_angle", 0.5f);
                // Moving the slider sends the change straight to active profile 2, which then
                // counts as unsaved: the save button is enabled and the unsaved notice shown.
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 810 && Mediator.buttonSaveChangesNew.interactable && Mediator.infoWarningPresetUnsaved.activeSelf));

                Find<Button>("ButtonSaveNew").onClick.Invoke();
                // Saving clears the FakeWheelbase's unsaved bit and disables the save button
                // again.
                Assert.True(Until(() => (fake.StatusBits & FakeWheelbase.UnsavedBit) == 0 && !Mediator.buttonSaveChangesNew.interactable));

                Drag("Slideraddr_max_angle", 0.25f);
                // A quarter of travel gives 495 against 810 at half travel.
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 495 && Mediator.buttonReset.interactable));
                Find<Button>("ButtonReset").onClick.Invoke();
                // Reset restores the last saved 810 on the base, in the wheelbase's cached
                // settings and on the slider position, which returns to 0.5.
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 810 && wheelbase.Profiles[2].Settings[WheelbaseProfileSettings.addr_max_angle] == 810
                                        && Find<SliderHandler>("Slideraddr_max_angle").sliderValue == 0.5f, 500));
            });
        }
    
        [Fact]
        public void SafetySlidersAndNotificationTogglesReachTheBaseRegisters()
        {
            Run((fake, wheelbase) =>
            {
                Show(PanelTypes.WheelbaseSafety);
                Drag("SliderHandsOffSensitivity", 1 / 3f);
                Drag("SliderAutomaticCenteringStrength", 0.2f);
                Drag("SliderSafeMode", 1f);
                // A third of the hands-off slider puts 1 in the low two bits of register 6002; 0.2
                // of centering strength becomes 20 in 6005 and a full safe-mode slider 100 in
                // 6006.
                Assert.True(Until(() => (fake.Registers[6002] & 3) == 1 && fake.Registers[6005] == 20 && fake.Registers[6006] == 100));

                Show(PanelTypes.WheelbaseAudio);
                Find<ToggleButtonDataHandler>("ToggleNotificationDeviceStart").toggleButton.isOn = false;
                // Toggles are set through isOn so their change events fire as for a user click.
                Assert.True(Until(() => fake.Registers[6004] == 0));
                Find<ToggleButtonDataHandler>("ToggleNotificationDeviceStart").toggleButton.isOn = true;
                Find<ToggleButtonDataHandler>("ToggleNotificationTorqueClipping").toggleButton.isOn = true;
                Find<ToggleButtonDataHandler>("ToggleNotificationResonanceReduction").toggleButton.isOn = true;
                // Torque clipping and resonance reduction share register 6002 with the hands-off
                // bits, as its bits 2 and 3; the base must also have recorded exactly one sound,
                // numbered 1.
                Assert.True(Until(() => fake.Registers[6004] == 1 && (fake.Registers[6002] & 0b1100) == 0b1100 && fake.Sounds.SequenceEqual(new[] { 1 })));
            });
        }

        [Fact]
        public void HighTorqueIsTurnedOnThroughItsDialogOffWithItsAutoEnableAndOnAgainByAutoEnableAtConnect()
        {
            Run((fake, wheelbase) =>
            {
                Show(PanelTypes.WheelbaseTorque);
                // Switching the toggle on raises a confirmation dialog rather than acting at once.
                Mediator.toggleButtonHighTorque.toggleButton.isOn = true;
                Engine.Step(2);
                // Presses the last toggle in the dialog area before answering; the following
                // assertion shows this also turns on the auto-enable setting.
                UnityEngine.Object.FindObjectOfType<MenuHandling.DialogBoxes.DialogBoxHandler>().dialogBoxConfirmationSpawnLocation
                    .GetComponentsInChildren<ToggleButtonHandler>(true).Last().button.onClick.Invoke();
                Answer("Yes");
                Assert.True(Until(() => fake.HighTorque && Mediator.leftPanelStatusText.text == "High torque"));
                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque));

                Mediator.toggleButtonHighTorque.toggleButton.isOn = false;
                Assert.True(Until(() => !fake.HighTorque && Mediator.leftPanelStatusText.text == "Low torque"));
                // Switching off through the toggle clears the auto-enable setting as well.
                Assert.False(SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque));

                SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, true);
                // A replug with the setting on must bring the base up in high torque without any
                // UI action.
                fake.Unplug();
                Assert.True(Until(() => WheelbaseDataMediator.GetCurrentSimSportsWheelbase() == null, 500));
                fake.Plug();
                Assert.True(Until(() => fake.HighTorque, 500));
            });
        }

        [Fact]
        public void TurningTheBaseMovesTheWheelGraphicAndTheCentreButtonCentresIt()
        {
            Run((fake, wheelbase) =>
            {
                fake.Angle = 90;
                Assert.True(Until(() => Find<TextMeshProUGUI>("Degrees").text == "90"));
                // Adding 360 before the modulo keeps the angle in 0..359 whichever sign Unity
                // reports, so a 90-degree turn shows as 270, the graphic being rotated the
                // opposite way.
                Assert.Equal(270, (int)Math.Round((Find<Image>("WheelGraphic").transform.eulerAngles.z + 360) % 360));

                Find<Button>("ButtonCenterCalibration").onClick.Invoke();
                // The centre button zeroes the base's angle, and the readout follows.
                Assert.True(Until(() => fake.Angle == 0 && Find<TextMeshProUGUI>("Degrees").text == "0"));
            });
        }

        [Fact]
        public void AColourPickedInTheLedPanelReachesTheBaseLedsAndTheToggleDarkensThem()
        {
            Run((fake, wheelbase) =>
            {
                // The screen is not opened in this test (open is false), so the LED panel's enable
                // handler is called directly before using the picker.
                Mediators.LedRendering.LedMediatorMaster.Instance.OnPanelEnable();
                Find<LEDColorPickerHSV>("WheelbaseColorPicker").SetColorAndPickerPositionFromRGB(Color.blue, false, 1);
                // B above 200 rather than 255 allows for the picker's colour conversion.
                Assert.True(Until(() => fake.Leds.All(c => c.R == 0 && c.G == 0 && c.B > 200)));

                Find<ToggleButtonHandler>("WheelbaseLedToggle").SetButtonState(false);
                Assert.True(Until(() => fake.Leds.All(c => c.R == 0 && c.G == 0 && c.B == 0)));
                // Turned back on so the LEDs are not left dark before the run ends.
                Find<ToggleButtonHandler>("WheelbaseLedToggle").SetButtonState(true);
            }, false);
        }
    
        [Fact]
        public void ThePresetIsExportedAsXmlAndImportedAsANewPresetOrOverTheCurrentOne()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wheelbase-preset.xml");
            Run((fake, wheelbase) =>
            {
                // The next save dialog returns this path instead of asking, so export writes
                // straight to the temporary file.
                StandaloneFileBrowser.NextSavePath = file;
                Find<Button>("ButtonExport").onClick.Invoke();
                // The active preset at start is "My preset", so its name must be in the exported
                // XML.
                Assert.Contains("<Name>My preset</Name>", System.IO.File.ReadAllText(file));

                StandaloneFileBrowser.NextOpenPaths = new[] { file };
                Find<Button>("ButtonImportAsNew").onClick.Invoke();
                // Import as new appends the file's preset as a fourth one and makes it active.
                Assert.True(Until(() => fake.ProfileCount == 4 && fake.Profiles[3].Name == "My preset" && fake.ActiveProfile == 3));

                Find<DropDownMenuHandler>("WheelbasePresets").SelectDropDownMenuItem(2);
                Assert.True(Until(() => wheelbase.CurrentProfile == 2));
                Drag("Slideraddr_max_angle", 0.5f);
                // Profile 2 is changed after the export, so the file still holds its earlier
                // angle.
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 810));
                StandaloneFileBrowser.NextOpenPaths = new[] { file };
                Find<Button>("ButtonImportAsOverride").onClick.Invoke();
                Answer("userDialogAskAcceptText");
                // Importing over the current preset after the confirmation restores 900 from the
                // file without adding a preset.
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 900 && fake.ProfileCount == 4));
            });
        }
    
        /// <summary>Runs in .ci/run's pass against the storage emulator, which the cloud storage setting names.</summary>
        [Fact, Trait("Storage", "Emulator")]
        public void ThePresetDownloadButtonZipsTheBaseTypesPresetsAndOneImportedReachesTheBase()
        {
            string zip = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wheelbase-presets.zip");
            string preset = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GT.xml");
            // Deleted first so the Exists wait below can only be satisfied by a newly written zip.
            System.IO.File.Delete(zip);
            Run((fake, wheelbase) =>
            {
                // The container name is the base URL with its trailing slash trimmed.
                var container = CloudStorageAccount.Parse(AzureConnectionManager.AzureConnectionString).CreateCloudBlobClient()
                    .GetContainerReference(AzureConnectionManager.RACEHUB_URL_BASE.TrimEnd('/'));
                container.CreateIfNotExists();
                foreach (string blob in new[] { "SimSportsWheelbaseForte/Drift.xml", "SimSportsWheelbaseForte/GT.xml", "SimSportsWheelbaseInitium/Rally.xml" })
                    container.GetBlockBlobReference("CalvelinWheelbasePresets/" + blob).UploadText($"<RaceHubWheelbaseProfile><Name>{blob.Split('/', '.')[1]}</Name></RaceHubWheelbaseProfile>");

                StandaloneFileBrowser.NextSavePath = zip;
                Find<Button>("ButtonDownloadPresets").onClick.Invoke();
                Assert.True(Until(() => System.IO.File.Exists(zip)));
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                {
                    // Only the two presets in the SimSportsWheelbaseForte folder are zipped; the
                    // Rally preset in the other folder is left out, so the connected base's type
                    // chooses the folder.
                    Assert.Equal(new[] { "Drift.xml", "GT.xml" }, archive.Entries.Select(e => e.Name).OrderBy(n => n));
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(archive.GetEntry("GT.xml"), preset, true);
                }
                StandaloneFileBrowser.NextOpenPaths = new[] { preset };
                Find<Button>("ButtonImportAsNew").onClick.Invoke();
                // The extracted GT.xml imports as a fourth preset, showing a downloaded file is
                // accepted by the base.
                Assert.True(Until(() => fake.ProfileCount == 4 && fake.Profiles[3].Name == "GT"));
            });
        }
    }
}
