/*
 * Runs the program against a fake set of pedals and drives the pedal screen, checking that bars,
 * calibration, deadzones, maps, profile import and export, and saves reach both the device and the
 * screen. PedalsRun clears stored pedal profiles unless asked to keep them, starts a ProgramRun,
 * puts the window in front, plugs in the fake and opens the pedal screen. On disposal it unplugs
 * the fake and waits until no device is connected. Tests that check persistence open a second
 * PedalsRun with the same fake and keepProfiles set, so the stored profile is read back on
 * reconnect.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AwesomeCharts;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using Race_Hub_Scripts.SimSportsDevices.XML;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowsNative;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class PedalsTests
    {
        /// <summary>
        /// Single throws when the name is missing or appears more than once, so a duplicated scene
        /// name fails the test here.
        /// </summary>
        private static Transform Named(string name) => Object.FindObjectsOfType<Transform>(true).Single(t => t.name == name);

        /// <summary>A part of a named object, by the name the scene gives it.</summary>
        private static T Part<T>(string owner, string part) where T : Component => Named(owner).Find(part).GetComponent<T>();

        private static void Click(string owner, string button) => Part<Button>(owner, button).onClick.Invoke();

        private static void Click(string button) => Named(button).GetComponent<Button>().onClick.Invoke();

        private static string Text(string owner, string part) => Part<TMP_Text>(owner, part).text;

        /// <summary>Sets a pedal's input and waits until the program has read and shown it.</summary>
        private static void Press(FakePedals fake, PedalPin pin, ushort value)
        {
            fake.Pin((int)pin).Input = value;
            // Waits until the mediator's raw reading equals the value, then steps three frames so
            // the screen catches up before the caller asserts.
            Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal.GetPedalInputHolder(pin).raw == value), "the input did not arrive");
            Engine.Step(3);
        }

        /// <summary>
        /// The settings reach the pedals' memory a minute (of fixed updates) after a change; the
        /// save ends before the run does, as its flag outlives the run.
        /// </summary>
        private static void AssertSaved(FakePedals fake, int before)
        {
            // Both conditions are required: SaveCount must rise and IsSaving must be clear, so no
            // save is still in flight when the run ends.
            Assert.True(Engine.StepUntil(() => fake.SaveCount > before && !MediatorPedalsMaster.IsSaving, 4000), "the settings were not saved on the pedals");
        }

        /// <summary>
        /// The program started with the fake plugged in (its stored pedal profiles deleted first
        /// unless kept), the pedals found and their screen opened from the left panel.
        /// </summary>
        private sealed class PedalsRun : IDisposable
        {
            private readonly ProgramRun run;
            private readonly FakePedals fake;

            public PedalsRun(FakePedals fake, bool keepProfiles = false)
            {
                // The whole profile base directory is deleted recursively, so each run starts from
                // default pedal settings unless profiles are kept.
                string profiles = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.Pedal);
                if (!keepProfiles && Directory.Exists(profiles))
                {
                    Directory.Delete(profiles, true);
                }
                // The previous pedal is captured so the connect wait needs a new CurrentPedal, not
                // one left over from an earlier run.
                var before = MediatorPedalsMaster.CurrentPedal;
                run = new ProgramRun();
                // The user sits at the program: its window is in front, its frame rate settled.
                User32.Window.Foreground = true;
                // Zeroing this time lets the graphics mode change at once instead of holding the
                // frame rate back.
                FPSTarget.Instance.graphicsModeChangeNotAllowedTime = 0;
                this.fake = fake;
                fake.Plug();
                try
                {
                    // Up to 1000 steps are allowed for a new pedal object and an active left-panel
                    // button, which the click below needs.
                    Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal != before && MediatorPedalsMaster.CurrentPedal != null
                        && Named("LeftButtonDEVICEPEDAL").GetComponent<LeftPanelButton>().activated, 1000), "the pedals did not connect");
                    Click("LeftButtonDEVICEPEDAL");
                    // The screen counts as open only once the program has focus, the content panel
                    // is active and the title shows the expected model name.
                    Assert.True(Until(() => GraphicsOptimization.currentFocus && Named("ContentPanelDEVICEPEDAL").gameObject.activeInHierarchy
                        && Named("PedalTitle").GetComponent<Text>().text.StartsWith("Forte")), "the pedal screen did not open");
                }
                catch
                {
                    // A failed setup still unplugs the fake and ends the run before the exception
                    // goes on, because the caller's using never gets the object.
                    Dispose();
                    throw;
                }
            }

            /// <summary>Unplugs the fake and waits until the program has let the pedals go.</summary>
            public void Dispose()
            {
                fake.Unplug();
                // The wait comes before run.Dispose, so the program sees the disconnect while it
                // is still running.
                Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                run.Dispose();
            }
        }

        [Fact]
        public void TheBarsFollowThePedalsAndAnUnpluggedClutchHidesItsBarAndMap()
        {
            var fake = new FakePedals("PEDALS0001");
            using (new PedalsRun(fake))
            {
                Click("ButtonCALIBRATION");
                // 16384 and 32768 out of 65535 give 25% and 50%; the brake bar's fill width,
                // anchorMax.x, must be 0.5 to two decimals.
                fake.Pin(0).Input = 16384;
                fake.Pin(1).Input = 32768;
                Assert.True(Until(() => Text("CalibrationBarThrottle", "inputValueText") == "25%" && Text("CalibrationBarBrake", "inputValueText") == "50%"),
                    "the bars did not follow the pedals");
                Assert.Equal(0.5f, Part<RectTransform>("CalibrationBarBrake", "Area").anchorMax.x, 2);

                Assert.True(Named("CalibrationBarClutch").gameObject.activeSelf && Named("PedalMapClutch").gameObject.activeSelf);
                // Unplugging only the clutch must hide both its calibration bar and its map.
                fake.ClutchConnected = false;
                Assert.True(Until(() => !Named("CalibrationBarClutch").gameObject.activeSelf && !Named("PedalMapClutch").gameObject.activeSelf),
                    "the clutch's bar and map stayed");
            }
        }

        [Fact]
        public void CalibratingTheBrakeSetsAndSavesItsRangeWhileCancelChangesNothing()
        {
            var fake = new FakePedals("PEDALS0002");
            using (new PedalsRun(fake))
            {
                var brake = fake.Pin((int)PedalPin.Brake);
                Click("ButtonCALIBRATION");
                // The first calibration is cancelled after travel from 10000 to 50000, so the
                // range must stay at the full 0..65535.
                Press(fake, PedalPin.Brake, 10000);
                Click("CalibrationBarBrake", "calibrationButton");
                Press(fake, PedalPin.Brake, 50000);
                Click("CalibrationBarBrake", "cancelButton");
                Engine.Step(10);
                Assert.Equal((0, 65535), (brake.CalibrationMin, brake.CalibrationMax));
                Assert.Equal("Calibrate", Text("CalibrationBarBrake", "calibrationButtonText"));

                int saves = fake.SaveCount;
                Press(fake, PedalPin.Brake, 5000);
                Click("CalibrationBarBrake", "calibrationButton");
                // During calibration the button's label reads Complete.
                Assert.Equal("Complete", Text("CalibrationBarBrake", "calibrationButtonText"));
                // The low value is pressed again after calibration starts so the sweep records
                // 5000 as its minimum before reaching 60000.
                Press(fake, PedalPin.Brake, 5000);
                Press(fake, PedalPin.Brake, 60000);
                Assert.True(Part<Button>("CalibrationBarBrake", "calibrationButton").interactable, "the sweep did not complete");
                Click("CalibrationBarBrake", "calibrationButton");
                // Worked numbers: 5000 + 65 = 5065 and 60000 − 65 = 59935.
                Assert.True(Until(() => brake.CalibrationMin == 5065 && brake.CalibrationMax == 59935), $"calibrated {brake.CalibrationMin}..{brake.CalibrationMax}");
                Assert.True(Until(() => Text("CalibrationBarBrake", "calibrationButtonText") == "Calibrate" && !Named("CalibrationBarBrake").Find("cancelButton").gameObject.activeSelf),
                    "the brake's bar stayed in calibration");
                AssertSaved(fake, saves);

                // The next pedal's Calibrate starts its own calibration; Cancel leaves its range as it was.
                var clutch = fake.Pin((int)PedalPin.Clutch);
                // Starting the clutch calibration after the brake's completes checks that each bar
                // keeps its own calibration state.
                Click("CalibrationBarClutch", "calibrationButton");
                Assert.True(Until(() => Text("CalibrationBarClutch", "calibrationButtonText") == "Complete"), "the clutch's calibration did not start");
                Click("CalibrationBarClutch", "cancelButton");
                Engine.Step(10);
                Assert.Equal((0, 65535), (clutch.CalibrationMin, clutch.CalibrationMax));
            }
        }

        [Fact]
        public void ADeadzoneSliderDragSetsAtMost45PercentAndSaves()
        {
            var fake = new FakePedals("PEDALS0003");
            using (new PedalsRun(fake))
            {
                Click("ButtonCALIBRATION");
                int saves = fake.SaveCount;
                var slider = Part<SliderHandler>("CalibrationBarThrottle", "valueSlider");
                // 0.6 is above the limit, so the drag end clamps it: the pin gets 45 and the
                // slider shows 0.45.
                slider.slider.value = 0.6f;
                slider.OnSliderValueChangedPointerUp();
                Assert.True(Until(() => fake.Pin(0).DeadzoneMin == 45), "the deadzone was not set");
                Assert.Equal(0.45f, slider.sliderValue, 2);
                AssertSaved(fake, saves);
            }
        }

        [Fact]
        public void PedalsUnpluggedWhileTheirSettingsAreSavedTakeTheNextSaveWhenPluggedInAgain()
        {
            var fake = new FakePedals("PEDALS0007");
            using (new PedalsRun(fake))
            {
                Click("ButtonCALIBRATION");
                int saves = fake.SaveCount;
                var slider = Part<SliderHandler>("CalibrationBarThrottle", "valueSlider");
                slider.slider.value = 0.1f;
                slider.OnSliderValueChangedPointerUp();
                // As in the handbrake test, the unplug falls during the first save, and the next
                // change must still be saved after the pedals reconnect.
                Assert.True(Engine.StepUntil(() => fake.SaveCount > saves, 4000), "the first save did not start");
                fake.Unplug();
                Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal == null, 500), "the pedals were not let go");
                fake.Plug();
                Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal?.connected == true, 500), "the pedals did not come back");
                // Fifty steps let the reconnect settle before the next drag.
                Engine.Step(50);

                saves = fake.SaveCount;
                slider.slider.value = 0.2f;
                slider.OnSliderValueChangedPointerUp();
                Assert.True(Until(() => fake.Pin(0).DeadzoneMin == 20), "the deadzone was not set");
                AssertSaved(fake, saves);
            }
        }

        [Fact]
        public void AnEditedCurveAndTheMapsToggleSetThePedalsAndSurviveARestart()
        {
            var fake = new FakePedals("PEDALS0004");
            var throttle = fake.Pin((int)PedalPin.Throttle);
            using (new PedalsRun(fake))
            {
                int saves = fake.SaveCount;
                Click("ButtonPEDAL_MAPS");
                Engine.Step();
                // The toggle's inner button is clicked directly; the throttle pin's
                // ResponseCurveActive shows the maps were switched on.
                Click("PEDAL_MAPS", "toggleButton/button");
                Assert.True(Until(() => throttle.ResponseCurveActive), "the toggle did not turn the maps on");

                // The mouse drags the curve's last point (100% in, 100% out) down to 50% out on the 200 x 200 chart area.
                var area = Part<RectTransform>("PedalMapThrottle", "ChartArea").position;
                // The area's position is the centre of the 200 × 200 area, so +(100, 100) is the
                // top-right point at 100% in and 100% out, and +(100, 0) is 50% out.
                Mouse(0, area + new Vector3(100, 100), area + new Vector3(100, 0));
                // Index 90 lies midway between the 80% point, still at 80 out, and the moved last
                // point at 50, so it holds (80 + 50) / 2 = 65.
                Assert.True(Until(() => throttle.ResponseCurve[100] == 50 && throttle.ResponseCurve[90] == 65), "the curve was not set");
                Assert.Equal(0.5f, Named("PedalMapThrottle").GetComponent<LineChartWrapper>().GetLineChartEntries().Last().Value, 2);
                AssertSaved(fake, saves);

                // A right click deletes the point at 80%: the curve runs straight from 60% to the last point.
                Mouse(1, area + new Vector3(60, 60), area + new Vector3(60, 60));
                // The click at +(60, 60) is 50% + 30% = 80% on each axis. With that point gone,
                // index 80 lies midway between 60 at the 60% point and 50 at the last point,
                // giving 55.
                Assert.True(Until(() => throttle.ResponseCurve[80] == 55), "the point was not deleted");
            }
            // The same fake is plugged into a new run that keeps the stored profiles, so the map
            // and the toggle must come back from them.
            using (new PedalsRun(fake, keepProfiles: true))
            {
                Click("ButtonPEDAL_MAPS");
                Engine.Step(10);
                Assert.True(throttle.ResponseCurveActive && throttle.ResponseCurve[100] == 50, "the pedals lost the map");
                Assert.True(Part<ToggleButtonHandler>("PEDAL_MAPS", "toggleButton").GetButtonState());
                Assert.Equal(0.5f, Named("PedalMapThrottle").GetComponent<LineChartWrapper>().GetLineChartEntries().Last().Value, 2);
            }
        }

        [Fact]
        public void AnExportedProfileEditedAndImportedIsAppliedToThePedalsAndTheScreen()
        {
            var fake = new FakePedals("PEDALS0005");
            // The file names contain spaces, so the export and import paths are tested with
            // spaces.
            string exported = Path.Combine(Path.GetTempPath(), "exported pedals.xml");
            string edited = Path.Combine(Path.GetTempPath(), "edited pedals.xml");
            using (new PedalsRun(fake))
            {
                StandaloneFileBrowser.NextSavePath = exported;
                Click("ContentPanelDEVICEPEDAL", "ButtonExportProfile");
                // The file is loaded straight after the click with no wait, so the export must be
                // written during the click.
                var profile = XDocument.Load(exported);
                Assert.Equal("RaceHubPedalProfile", profile.Root.Name.LocalName);
                Assert.Equal("0", profile.Root.Element("Brake").Element("DeadzoneMinimum").Value);

                profile.Root.Element("Brake").Element("DeadzoneMinimum").Value = "12";
                // The edit also turns the map toggle on, so one import changes both a deadzone and
                // the maps.
                profile.Root.Element("PedalMapToggle").Value = "true";
                profile.Save(edited);
                StandaloneFileBrowser.NextOpenPaths = new[] { edited };
                Click("ContentPanelDEVICEPEDAL", "ButtonImportProfile");
                Assert.True(Until(() => Object.FindObjectsOfType<ButtonSerializedValues>().Any(b => b.buttonText.text == "Import")), "no import dialog");
                // Single requires exactly one Import button in the scene when it is clicked.
                Object.FindObjectsOfType<ButtonSerializedValues>().Single(b => b.buttonText.text == "Import").GetComponent<Button>().onClick.Invoke();

                // Pin 1 is checked for the brake's deadzone and pin 0 for the map flag. The screen
                // is checked as well, through the brake slider's text and the toggle.
                Assert.True(Until(() => fake.Pin(1).DeadzoneMin == 12 && fake.Pin(0).ResponseCurveActive), "the profile was not applied to the pedals");
                Assert.True(Until(() => Text("CalibrationBarBrake", "valueSlider/sliderValueText") == "12%"
                    && Part<ToggleButtonHandler>("PEDAL_MAPS", "toggleButton").GetButtonState()), "the screen does not show the profile");
            }
            using (new PedalsRun(fake, keepProfiles: true))
            {
                Click("ButtonCALIBRATION");
                Engine.Step(10);
                // After a restart with profiles kept, the imported values must still be on the
                // pedals and on screen.
                Assert.True(fake.Pin(1).DeadzoneMin == 12 && fake.Pin(0).ResponseCurveActive, "the pedals lost the imported profile");
                Assert.Equal("12%", Text("CalibrationBarBrake", "valueSlider/sliderValueText"));
            }
        }

        [Fact]
        public void PedalsWithABrakeVariantOverrideShowAPlusAndOpenOnCalibration()
        {
            // The fake reports these mechanical override bytes; with them the title gains a plus
            // sign and the screen opens on calibration instead of the showroom.
            var fake = new FakePedals("PEDALS0006") { MechOverrides = new byte[] { 0, 2, 0, 0, 0, 0 } };
            using (new PedalsRun(fake))
            {
                Assert.Equal("Forte +", Named("PedalTitle").GetComponent<Text>().text);
                Assert.True(Named("CALIBRATION").gameObject.activeSelf && !Named("SHOWROOM").gameObject.activeSelf, "the screen did not open on calibration");
            }
        }
    }
}
