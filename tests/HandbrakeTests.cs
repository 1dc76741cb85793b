/*
 * Runs the program against a fake handbrake and drives its screen through Unity UI components,
 * checking that values reach the device, the screen and the saved profile file. OnHandbrakeScreen
 * starts a ProgramRun, plugs in the fake, waits until the program treats it as the current
 * handbrake, opens its screen and hands the fake and the screen to a test body. Afterwards it
 * unplugs the fake, so the next run starts without it. Most checks poll with Until, because the
 * program reads the device and writes files over later frames.
 */
using System;
using System.IO;
using System.Linq;
using MenuHandling.DialogBoxes;
using Mediators.Handbrake;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using Race_Hub_Scripts.SimSportsDevices.XML;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class HandbrakeTests
    {
        /// <summary>
        /// Searches every descendant of root, inactive ones included, and takes the first with the
        /// name; First throws when none matches.
        /// </summary>
        private static GameObject Find(Transform root, string name) => root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

        /// <summary>
        /// Searches every Transform in the scene, inactive ones included, so objects on hidden
        /// panels are found too; when names repeat, the first one found is used.
        /// </summary>
        private static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;

        /// <summary>Starts the program, plugs in a handbrake (no pedals) and opens its screen from the left panel.</summary>
        private static void OnHandbrakeScreen(string serialNumber, Action<FakeHandbrake, Transform> during)
        {
            // The finally block sits inside the using, so the fake is unplugged before the run is
            // disposed, even when an assertion fails.
            using (new ProgramRun())
            {
                var button = Named("LeftButtonHANDBRAKE").GetComponent<LeftPanelButton>();
                var handbrake = new FakeHandbrake(serialNumber);
                handbrake.Plug();
                try
                {
                    // Both conditions are needed: the left-panel button must be active so its
                    // click opens the screen, and the mediator must report this serial so the
                    // screen binds to this fake and not a previous one.
                    Assert.True(Until(() => button.activated && MediatorHandbrakeMaster.CurrentHandbrake?.SerialNumber == serialNumber, 500), "the handbrake did not connect");
                    button.button.onClick.Invoke();
                    // The test body gets the content panel, and its Find calls look only beneath
                    // that panel.
                    during(handbrake, Named("ContentPanelHANDBRAKE").transform);
                }
                finally
                {
                    // The fake is unplugged here rather than in the test body, so a failing test
                    // still frees the device for the next run.
                    handbrake.Unplug();
                    // The next run finds no handbrake of this one left.
                    Until(() => !button.activated, 500);
                }
            }
        }

        /// <summary>The saved default profile of the handbrake, as the file holds it.</summary>
        private static string SavedProfile() => File.ReadAllText(Directory.GetFiles(XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Handbrake), "Default*.xml").Single());

        [Fact]
        public void AnalogAndButtonInputsShowOnTheHandbrakeScreenWithoutPedals()
        {
            // 32768 out of 65535 is about half, so the bar's text is expected to read 50%.
            OnHandbrakeScreen("HBINPUT001", (handbrake, screen) =>
            {
                var input = Find(screen, "inputValueText").GetComponent<TMP_Text>();
                handbrake.Pin(0).Input = 32768;
                Assert.True(Until(() => input.text == "50%"), "the analog input did not show: " + input.text);

                var pressed = Find(screen, "pressedIndicator");
                // Setting Buttons to 1 presses the button and 0 releases it; the indicator's
                // activeSelf is polled for each change.
                handbrake.Buttons = 1;
                Assert.True(Until(() => pressed.activeSelf), "the pressed button did not show");
                handbrake.Buttons = 0;
                Assert.True(Until(() => !pressed.activeSelf), "the released button did not show");
            });
        }

        [Fact]
        public void CalibrationDeadzonesMapAndProfilesReachTheHandbrake()
        {
            OnHandbrakeScreen("HBCALIB001", (handbrake, screen) =>
            {
                // Calibrate: the pin travels from 1000 to 60000; the stored range keeps 65 of padding at each end.
                var calibrate = Find(screen, "calibrationButton").GetComponent<Button>();
                // Waiting for 1% on screen confirms the low reading arrived before calibration
                // starts, so the sweep begins at 1000.
                handbrake.Pin(0).Input = 1000;
                Assert.True(Until(() => Find(screen, "inputValueText").GetComponent<TMP_Text>().text == "1%"), "the input did not arrive");
                calibrate.onClick.Invoke();
                // While calibrating, the handbrake reports the flag and the button stays
                // non-interactable until enough travel has been seen.
                Assert.True(Until(() => handbrake.CalibrationInProgress && !calibrate.interactable), "the calibration did not start");
                // The condition is never true, so Until runs to its full count and simply holds
                // the pin at the low position.
                Until(() => false, 25); // half a second at the lowest position
                handbrake.Pin(0).Input = 60000;
                // The button becomes clickable again once the sweep from 1000 to 60000 has been
                // seen; the second click completes the calibration.
                Assert.True(Until(() => calibrate.interactable), "the calibration did not see the travel");
                calibrate.onClick.Invoke();
                // Worked numbers: 1000 + 65 = 1065 and 60000 − 65 = 59935, the padded range that
                // is written to the pin.
                Assert.True(Until(() => handbrake.Pin(0).CalibrationMin == 1065 && handbrake.Pin(0).CalibrationMax == 59935 && !handbrake.CalibrationInProgress),
                    $"calibrated {handbrake.Pin(0).CalibrationMin}..{handbrake.Pin(0).CalibrationMax}");
                Assert.Equal("Calibrate", Find(screen, "calibrationButtonText").GetComponent<TMP_Text>().text);

                // Calibrate again and Cancel: the calibration starts anew and the range stays.
                calibrate.onClick.Invoke();
                Assert.True(Until(() => handbrake.CalibrationInProgress), "the calibration did not start again");
                Find(screen, "cancelButton").GetComponent<Button>().onClick.Invoke();
                Assert.True(Until(() => !handbrake.CalibrationInProgress), "the calibration was not cancelled");
                // After the cancelled second run, the range must still equal the first
                // calibration's values.
                Assert.Equal((1065, 59935), (handbrake.Pin(0).CalibrationMin, handbrake.Pin(0).CalibrationMax));

                // Deadzones: a drag of each slider sets the pin; the end of the drag saves the profile.
                foreach (var (slider, value) in new[] { ("valueSlider", 0.1f), ("valueSliderTop", 0.05f) })
                {
                    var handler = Find(screen, slider).GetComponent<SliderHandler>();
                    // Setting the slider's value alone is not enough; OnPointerUp(null) stands in
                    // for the end of the drag that applies and saves it. 0.1 becomes a 10% lower
                    // deadzone and 0.05 a 5% upper one.
                    handler.slider.value = value;
                    handler.OnPointerUp(null);
                }
                Assert.True(Until(() => handbrake.Pin(0).DeadzoneMin == 10 && handbrake.Pin(0).DeadzoneMax == 5), "the deadzones were not set");
                // The default profile on disk is polled, because its save can land frames after
                // the pin is set.
                Assert.True(Until(() => SavedProfile().Contains("<DeadzoneMinimum>10</DeadzoneMinimum>")), "the deadzones were not saved");

                // Map: switched on, then the mouse drags a point from (40%, 40%) to (40%, 80%) of the 400 x 400 chart.
                Named("ButtonHandbrakeMap").GetComponent<Button>().onClick.Invoke();
                // One step gives the map panel a frame after the click before its toggle is read.
                Engine.Step();
                var toggle = Find(screen, "toggleButton").GetComponent<ToggleButtonHandler>();
                // The toggle is clicked only when it is off, because a click flips its state.
                if (!toggle.GetButtonState())
                {
                    toggle.button.onClick.Invoke();
                }
                Assert.True(Until(() => handbrake.Pin(0).ResponseCurveActive), "the map was not switched on");
                // Mouse button 0 drags between these points. They match a chart centred on the
                // origin: 40% of 400 is 160, less 200 is −40; 80% is 320, less 200 is 120.
                Mouse(0, new Vector3(-40, -40), new Vector3(-40, 120));
                // The point at 40% input now gives 80 output, so curve index 40 must hold 80.
                Assert.True(Until(() => handbrake.Pin(0).ResponseCurve[40] == 80), "the curve was not set: " + handbrake.Pin(0).ResponseCurve[40]);

                // Profiles: the export holds the handbrake's settings; an edited copy imported sets them.
                string exported = Path.Combine(Path.GetTempPath(), "handbrake-export.xml");
                // The save path is set ahead, so the export click writes to this temp file without
                // a dialog.
                StandaloneFileBrowser.NextSavePath = exported;
                Find(screen, "ButtonExportProfile").GetComponent<Button>().onClick.Invoke();
                Assert.True(Until(() => File.Exists(exported)), "nothing was exported");
                string xml = File.ReadAllText(exported);
                Assert.Contains("<DeadzoneMinimum>10</DeadzoneMinimum>", xml);
                string edited = Path.Combine(Path.GetTempPath(), "handbrake-edited.xml");
                // The trailing "<" in the search text limits the replacement to a value of exactly
                // 10.
                File.WriteAllText(edited, xml.Replace("<DeadzoneMinimum>10<", "<DeadzoneMinimum>20<"));
                StandaloneFileBrowser.NextOpenPaths = new[] { edited };
                Find(screen, "ButtonImportProfile").GetComponent<Button>().onClick.Invoke();
                ButtonSerializedValues accept = null;
                // The predicate assigns the found button as it polls, so accept holds the dialog's
                // Import button once Until succeeds.
                Assert.True(Until(() => (accept = Object.FindObjectsOfType<ButtonSerializedValues>().FirstOrDefault(b => b.buttonText.text == "Import")) != null), "no import dialog");
                accept.GetComponent<Button>().onClick.Invoke();
                // Both the pin and the slider text must show 20, so the import reaches the device
                // and the screen alike.
                Assert.True(Until(() => handbrake.Pin(0).DeadzoneMin == 20 && DeadzoneText(screen) == "20%"), "the imported profile was not applied");
            });

            // The program started again: the handbrake connecting takes the imported profile, and the screen shows it.
            OnHandbrakeScreen("HBCALIB001", (handbrake, screen) =>
            {
                // A new ProgramRun with the same serial must load the imported profile from disk
                // and send it to the handbrake on connect.
                Assert.True(Until(() => handbrake.Pin(0).DeadzoneMin == 20 && DeadzoneText(screen) == "20%"), "the imported profile was not kept");
            });
        }

        /// <summary>
        /// The slider text is taken from the lower deadzone slider inside the calibration bar.
        /// </summary>
        private static string DeadzoneText(Transform screen) => Find(screen, "CalibrationBar").transform.Find("valueSlider/sliderValueText").GetComponent<TMP_Text>().text;

        [Fact]
        public void TheInputModeRadioSetsTheHandbrakeAndSavesAndAModeChangedOnTheHandbrakeMovesIt()
        {
            OnHandbrakeScreen("HBMODE0001", (handbrake, screen) =>
            {
                var analog = Find(screen, "RadioAnalog").GetComponent<RadioButtonHandler>();
                var button = Find(screen, "RadioButton").GetComponent<RadioButtonHandler>();
                // A fresh handbrake starts in analog mode, so the Analog radio must be on before
                // anything changes.
                Assert.True(Until(() => analog.RadioButtonState == RadioButtonState.ON), "the radio does not show analog");

                button.button.onClick.Invoke();
                // Choosing the Button radio sets the handbrake's mode to 1, and the profile saves
                // the mode as Button.
                Assert.True(Until(() => handbrake.InputMode == 1), "the mode was not set");
                Assert.True(Until(() => SavedProfile().Contains("<inputMode>Button</inputMode>")), "the mode was not saved");

                // Here the change comes from the device side: mode 0 set on the fake must move the
                // radio back to Analog and be saved.
                handbrake.InputMode = 0;
                Assert.True(Until(() => analog.RadioButtonState == RadioButtonState.ON && button.RadioButtonState == RadioButtonState.OFF), "the radio did not follow");
                Assert.True(Until(() => SavedProfile().Contains("<inputMode>Analog</inputMode>")), "the mode was not saved");
            });
        }

        [Fact]
        public void AHandbrakeUnpluggedWhileItsSettingsAreSavedTakesTheNextSaveWhenPluggedInAgain()
        {
            OnHandbrakeScreen("HBSAVE0001", (handbrake, screen) =>
            {
                // The settings reach the handbrake's memory a minute (of fixed updates) after a change.
                int saves = handbrake.SaveCount;
                Find(screen, "RadioButton").GetComponent<RadioButtonHandler>().button.onClick.Invoke();
                // Up to 4000 steps are allowed for the delayed save to begin; a rise in SaveCount
                // marks its start.
                Assert.True(Engine.StepUntil(() => handbrake.SaveCount > saves, 4000), "the first save did not start");
                // The unplug falls while that save is running; the program must drop the handbrake
                // before it is plugged in again.
                handbrake.Unplug();
                Assert.True(Until(() => MediatorHandbrakeMaster.CurrentHandbrake == null, 500), "the handbrake was not let go");
                handbrake.Plug();
                Assert.True(Until(() => MediatorHandbrakeMaster.CurrentHandbrake?.SerialNumber == "HBSAVE0001", 500), "the handbrake did not come back");
                // Fifty steps let the reconnect settle before the next change.
                Engine.Step(50);

                saves = handbrake.SaveCount;
                Find(screen, "RadioAnalog").GetComponent<RadioButtonHandler>().button.onClick.Invoke();
                Assert.True(Until(() => handbrake.InputMode == 0), "the mode was not set");
                // The earlier interrupted save must not block later ones: this change must raise
                // SaveCount again.
                Assert.True(Engine.StepUntil(() => handbrake.SaveCount > saves, 4000), "the new setting was not saved on the handbrake");
            });
        }

        [Fact]
        public void AnImportedProfileSetsTheCalibrationMaximumOfTheHandbrakesPin()
        {
            OnHandbrakeScreen("HBCALMAX01", (handbrake, screen) =>
            {
                string exported = Path.Combine(Path.GetTempPath(), "handbrake-calmax.xml");
                StandaloneFileBrowser.NextSavePath = exported;
                Find(screen, "ButtonExportProfile").GetComponent<Button>().onClick.Invoke();
                Assert.True(Until(() => File.Exists(exported)), "nothing was exported");
                // The regex replaces whatever digits the export holds, so the edit works whatever
                // the current maximum is.
                File.WriteAllText(exported, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(exported),
                    "<BrakeCalibrationMax>\\d+<", "<BrakeCalibrationMax>50000<"));
                StandaloneFileBrowser.NextOpenPaths = new[] { exported };
                Find(screen, "ButtonImportProfile").GetComponent<Button>().onClick.Invoke();
                ButtonSerializedValues accept = null;
                Assert.True(Until(() => (accept = Object.FindObjectsOfType<ButtonSerializedValues>().FirstOrDefault(b => b.buttonText.text == "Import")) != null), "no import dialog");
                accept.GetComponent<Button>().onClick.Invoke();
                // The imported maximum of 50000 must reach pin 0 of the handbrake.
                Assert.True(Until(() => handbrake.Pin(0).CalibrationMax == 50000), "the calibration maximum was not set: " + handbrake.Pin(0).CalibrationMax);
            });
        }
    }
}
