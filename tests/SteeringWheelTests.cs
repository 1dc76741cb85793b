/*
 * Steering-wheel tests that drive the program's wheel screen through its Unity UI while a
 * FakeSteeringWheel takes the device's place and records what the program sends to it. WithWheel
 * frames every test: it starts a ProgramRun, plugs the fake and waits until the device manager and
 * the steering-wheel mediator both hold the wheel. It then opens the wheel screen if asked, runs
 * the test body and always unplugs. The helpers find objects by name and press buttons by invoking
 * onClick directly, and Until polls a condition. Settings are checked on the fake's fields and in
 * the profile XML on disk, which a later plug-in reads and applies again.
 */
using System;
using System.IO;
using System.Linq;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;
using AbsoluteEncoderMode = Race_Hub_Scripts.SimSportsDevices.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode;

namespace Tests
{
    public class SteeringWheelTests
    {
        /// <summary>
        /// Path of the default wheel profile: backslashes in the folder are swapped for the
        /// platform's separator before the fixed file name is added, so the path also works on
        /// systems that use '/'.
        /// </summary>
        private static string ProfilePath => XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.SteeringWheel)
                                                     .Replace('\\', Path.DirectorySeparatorChar) + "/Forte Formula Steering Wheel Profile.xml";

        /// <summary>
        /// Searches inactive objects too (true) and takes the first with the exact name; First
        /// throws when none exists, failing the test.
        /// </summary>
        private static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;

        /// <summary>
        /// Invokes the Button's onClick listeners directly, with no pointer events and no
        /// interactable check.
        /// </summary>
        private static void Click(string name) => Named(name).GetComponent<Button>().onClick.Invoke();

        /// <summary>The selector of the shown wheel picture for a control.</summary>
        private static SelectorButtonHandler Selector(WheelButtonType type, int index) => Object.FindObjectsOfType<SelectorButtonHandler>()
            .First(x => x.gameObject.activeInHierarchy && x.selectorType == type && x.buttonIndex == index);

        /// <summary>
        /// True when the selector's pressedIndicator child is itself active; activeSelf ignores
        /// whether its parents are active.
        /// </summary>
        private static bool ShowsPressed(WheelButtonType type, int index) => Selector(type, index).transform.Find("pressedIndicator").gameObject.activeSelf;

        /// <summary>
        /// Same check as ShowsPressed, made on the latchedIndicator child.
        /// </summary>
        private static bool ShowsLatched(WheelButtonType type, int index) => Selector(type, index).transform.Find("latchedIndicator").gameObject.activeSelf;

        /// <summary>Selects a control on the wheel picture, then presses a radio button of a mode group.</summary>
        private static void SetMode(WheelButtonType type, int index, string group, int mode)
        {
            // The mode group acts on the selected control, so the selector is clicked before the
            // radio button and clicked once more after it.
            Selector(type, index).GetComponent<Button>().onClick.Invoke();
            // mode indexes radioButtons, so the enum value passed in must match the button's
            // position in the group.
            Named(group).GetComponent<RadioButtonGroup>().radioButtons[mode].button.onClick.Invoke();
            Selector(type, index).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>Answers the dialog shown with its Accept button.</summary>
        private static void Accept()
        {
            // Looked up anew on every call, since the dialog and its Accept button may not exist
            // yet.
            Func<ButtonSerializedValues> accept = () => Object.FindObjectsOfType<ButtonSerializedValues>().FirstOrDefault(b => b.buttonText.text == "Accept");
            // A dialog that never appears fails with this message instead of a null reference on
            // the next line.
            Assert.True(Until(() => accept() != null, 50), "no dialog to accept");
            accept().GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// The first connected steering wheel, or null when none is connected; the disconnect wait
        /// below relies on that null.
        /// </summary>
        private static SimSportsSteeringWheel Connected() => GlobalDeviceManager.ConnectedSimSportsDevices.Values.OfType<SimSportsSteeringWheel>().FirstOrDefault();

        /// <summary>Starts the program, plugs the wheel and waits until it is connected and the master has it, then runs the test and unplugs it.</summary>
        private static void WithWheel(FakeSteeringWheel fake, Action test, bool openScreen = true)
        {
            using (new ProgramRun())
            {
                fake.Plug();
                try
                {
                    // Waits until the device manager lists the wheel and the mediator reports it
                    // as the current wheel, failing after Until's limit of 500.
                    Assert.True(Until(() => Connected() != null && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null, 500), "the wheel did not connect");
                    if (openScreen)
                    {
                        Click("LeftButtonDEVICESTEERINGWHEEL");
                        // The condition is never true, so Until runs its full count of 5 and gives
                        // the newly opened screen time to build.
                        Until(() => false, 5);
                    }
                    test();
                }
                finally
                {
                    // Unplugged in finally so that a failing test body still releases the fake
                    // before the run is disposed.
                    fake.Unplug();
                }
                // Reached only when the body passed; it checks that the program notices the
                // unplug.
                Assert.True(Until(() => Connected() == null, 500), "the wheel did not disconnect");
            }
        }

        [Fact]
        public void TheWheelConnectsShowsItsScreenAndKeepsItsDefaultProfile()
        {
            Start.Program.RegisterScenes(); // the profile folder is under the product's data path
            // With the profile gone, the first connection must write a default one, which the last
            // assert of the body checks.
            File.Delete(ProfilePath);
            WithWheel(new FakeSteeringWheel("WHEELTEST1"), () =>
            {
                Assert.True(Named("ContentPanelDEVICESTEERINGWHEEL").activeSelf);
                Assert.Equal("Forte Formula", Named("panelMenuText").GetComponent<Text>().text);
                Assert.Contains("2.1.0", Named("panelMenuFirmwareVersionText").GetComponent<TMP_Text>().text);
                Assert.True(File.Exists(ProfilePath));
            });

            // Between runs the saved left bite point is edited from 75 to 40, so the second wheel
            // can only get 40 from the file.
            File.WriteAllText(ProfilePath, File.ReadAllText(ProfilePath).Replace("<ClutchBitepointLeft>75<", "<ClutchBitepointLeft>40<"));
            var fake = new FakeSteeringWheel("WHEELTEST9");
            // A wheel with another serial reads the same file, because ProfilePath does not depend
            // on the serial; the screen stays closed, so connecting alone applies the value.
            WithWheel(fake, () => Assert.True(Until(() => fake.BitePoints[0] == 40), "the profile was not applied"), false);
        }
    
        [Fact]
        public void PressedControlsShowOnTheWheelPictureAndReachTheInputService()
        {
            var fake = new FakeSteeringWheel("WHEELTEST2");
            WithWheel(fake, () =>
            {
                Assert.False(ShowsPressed(WheelButtonType.BUTTON, 3));
                foreach (int bit in new[] { 3, 12, 17, 65 }) // button 3, a rocker's minus side, rotary 0's second position, the left paddle
                    fake.Press(bit);
                // Full travel on the left paddle, which the clutch input below reads as 1.
                fake.Paddles[0] = ushort.MaxValue;
                Assert.True(Until(() => ShowsPressed(WheelButtonType.BUTTON, 3) && ShowsPressed(WheelButtonType.ROCKERSWITCH, 0)
                                        && ShowsPressed(WheelButtonType.ROTARY, 0) && ShowsPressed(WheelButtonType.PADDLE, 0)), "the picture did not show the inputs");
                // An unpressed neighbour stays dark, so the picture does not light every button.
                Assert.False(ShowsPressed(WheelButtonType.BUTTON, 2));
                Assert.Equal(1f, DeviceInputService.GetDeviceInput(DeviceInputType.SteeringWheelButton, 3));
                Assert.Equal(1f, DeviceInputService.GetDeviceInput(DeviceInputType.SteeringWheelClutch, 0));
            });
        }
    
        [Fact]
        public void ButtonAndRockerModesReachTheWheelAndItsProfile()
        {
            var fake = new FakeSteeringWheel("WHEELTEST3");
            WithWheel(fake, () =>
            {
                // Button 0 is selected, the second LED swatch is picked and button 0 is clicked
                // again; the colour is checked on the picture after the replug below.
                Selector(WheelButtonType.BUTTON, 0).GetComponent<Button>().onClick.Invoke();
                Named("LEDGroupButtons").GetComponentsInChildren<LEDSelectorHandler>()[1].GetComponent<Button>().onClick.Invoke(); // green
                Selector(WheelButtonType.BUTTON, 0).GetComponent<Button>().onClick.Invoke();
                SetMode(WheelButtonType.BUTTON, 0, "ButtonModes", (int)SteeringWheelButtonModes.Constant);
                // Choosing the Constant radio button makes the fake report mode 1 and the profile
                // write Toggle.
                Assert.True(Until(() => fake.ButtonModes[0] == 1), "button 0 did not become a toggle");
                Assert.True(Until(() => File.ReadAllText(ProfilePath).Contains("<Mode>Toggle</Mode>")), "the profile did not keep button 0's mode");
                // The same group sets the rocker, whose minus side in the profile shows the mode.
                SetMode(WheelButtonType.ROCKERSWITCH, 0, "ButtonModes", (int)SteeringWheelButtonModes.Constant);
                Assert.True(Until(() => fake.RockerModes[0] == 1), "the rocker did not become a toggle");
                Assert.True(Until(() => File.ReadAllText(ProfilePath).Contains("<ModeMinus>Toggle</ModeMinus>")), "the profile did not keep the rocker's mode");
            });

            // Same serial as before, so the second run must restore the modes and the colour from
            // the saved profile.
            var replugged = new FakeSteeringWheel("WHEELTEST3");
            WithWheel(replugged, () =>
            {
                Assert.True(Until(() => replugged.ButtonModes[0] == 1 && replugged.RockerModes[0] == 1), "the modes were not applied again");
                // Only control 0 of each kind was changed, so control 1 stays unlatched.
                Assert.True(ShowsLatched(WheelButtonType.BUTTON, 0) && ShowsLatched(WheelButtonType.ROCKERSWITCH, 0));
                Assert.False(ShowsLatched(WheelButtonType.BUTTON, 1) || ShowsLatched(WheelButtonType.ROCKERSWITCH, 1));
                Assert.Equal(Color.green, Selector(WheelButtonType.BUTTON, 0).GetComponent<Image>().color);
            });
        }

        [Fact]
        public void RotaryAndPaddleModesAndTheBitePointReachTheWheel()
        {
            var fake = new FakeSteeringWheel("WHEELTEST4");
            WithWheel(fake, () =>
            {
                SetMode(WheelButtonType.ROTARY, 1, "RotaryModes", (int)AbsoluteEncoderMode.Absolute);
                Assert.True(Until(() => fake.RotaryModes[1] == (byte)AbsoluteEncoderMode.Absolute), "the rotary mode was not set");
                SetMode(WheelButtonType.PADDLE, 0, "PaddleModes", (int)PaddleMode.Split);
                // One paddle-mode choice sets every entry of ClutchModes.
                Assert.True(Until(() => fake.ClutchModes.All(x => x == (byte)PaddleMode.Split)), "the paddle mode was not set");

                var bitePoint = Named("calibrationBarHandler").transform.Find("valueSlider").GetComponent<SliderHandler>();
                // 0.4 on the slider becomes a bite point of 40 on every paddle (0.4 × 100);
                // OnPointerUp with no event data ends the change as releasing the handle would.
                bitePoint.SetSliderValue(0.4f);
                bitePoint.OnPointerUp(null);
                Assert.True(Until(() => fake.BitePoints.All(x => x == 40)), "the bite point was not set");
                // Setting the bite point leaves the paddle mode chosen above unchanged.
                Assert.Equal((byte)PaddleMode.Split, fake.ClutchModes[1]);
            });
        }
    
        [Fact]
        public void AButtonColourReachesItsLedAndTheBrightnessSliderDimsIt()
        {
            var fake = new FakeSteeringWheel("WHEELTEST5");
            WithWheel(fake, () =>
            {
                Selector(WheelButtonType.BUTTON, 0).GetComponent<Button>().onClick.Invoke();
                Named("LEDGroupButtons").GetComponentsInChildren<LEDSelectorHandler>()[0].GetComponent<Button>().onClick.Invoke(); // red
                // The first swatch gives LED 21 (button 0's) a strong red with no green, and
                // LedState becomes 1.
                Assert.True(Until(() => fake.LedState == 1 && fake.Leds[21].R > 200 && fake.Leds[21].G == 0), "button 0's LED did not turn red");
                // LED 22 stays off, so only the selected button's LED changes.
                Assert.Equal(0, fake.Leds[22].R);

                // Brightness 0 dims the LED without turning it off: its red must stay above 0 and
                // below 150.
                Named("ButtonBrightness").GetComponent<SliderHandler>().SetSliderValue(0f);
                Assert.True(Until(() => fake.Leds[21].R > 0 && fake.Leds[21].R < 150), "the LED was not dimmed");
            });
        }

        [Fact]
        public void TheShiftLightBrightnessSliderRunsThePreviewOnTheRpmLeds()
        {
            var fake = new FakeSteeringWheel("WHEELTEST6");
            WithWheel(fake, () =>
            {
                Named("BrightnessSTEERINGWHEEL_SHIFTLIGHTS").transform.Find("Slider").GetComponent<SliderHandler>().SetSliderValue(0.5f);
                // Counts how many of the first 15 LEDs (the RPM LEDs) show any colour.
                int Lit() => fake.Leds.Take(15).Count(x => x.R + x.G + x.B > 0);
                // The preview sweeps upward: fewer than 8 LEDs are lit at first and at least 12
                // later, and both stages must be seen.
                Assert.True(Until(() => Lit() > 0 && Lit() < 8), "the preview did not light the first RPM LEDs");
                Assert.True(Until(() => Lit() >= 12), "the preview did not light the later RPM LEDs");
            }, false);
        }
    
        [Fact]
        public void TheShiftLightSliderShowsItsValueWhenTheSubPanelOpensAgain()
        {
            WithWheel(new FakeSteeringWheel("WHEELTES11"), () =>
            {
                Click("ButtonWheelShiftLights");
                var slider = Named("ShiftLightBrightness").GetComponent<SliderHandler>().slider;
                // Sets the Unity Slider itself rather than going through the handler, then
                // switches to another sub-panel and back; the value is compared to 3 decimal
                // places.
                slider.value = 0.5f;
                Click("ButtonWheelButtonConfiguration");
                Click("ButtonWheelShiftLights");
                Assert.Equal(0.5f, slider.value, 3);
            });
        }

        [Fact]
        public void TheHidModeToggleReplugsTheWheelWithOneGamepad()
        {
            var fake = new FakeSteeringWheel("WHEELTEST7");
            WithWheel(fake, () =>
            {
                var toggle = Named("wheelButtonModeToggle").GetComponent<ToggleButtonHandler>();
                // The HID toggle starts on; clicking it opens a confirmation, which Accept
                // answers.
                Assert.True(toggle.GetButtonState());
                toggle.button.onClick.Invoke();
                Accept();
                // The wheel must reconnect with the one-gamepad descriptor, and the mediator's
                // current wheel must be that new connection.
                Assert.True(Until(() => fake.OneGamepad && Connected()?.HidDescriptorType == SteeringWheelDescriptorType.OneGamepad
                                        && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() == Connected(), 500), "the wheel did not come back with one gamepad");
                Assert.True(Until(() => !toggle.GetButtonState()), "the toggle does not show one gamepad");
                // Input still reaches the input service after the reconnection.
                fake.Press(3);
                Assert.True(Until(() => DeviceInputService.GetDeviceInput(DeviceInputType.SteeringWheelButton, 3) == 1f), "the input did not arrive");
            });
        }

        [Fact]
        public void ExportWritesTheSettingsAndImportAppliesOtherModes()
        {
            var fake = new FakeSteeringWheel("WHEELTEST8");
            string path = Path.Combine(Path.GetTempPath(), "exported wheel profile.xml");
            File.Delete(path);
            WithWheel(fake, () =>
            {
                // The path the file browser hands to the export.
                SFB.StandaloneFileBrowser.NextSavePath = path;
                Click("ExportButton");
                Assert.True(Until(() => File.Exists(path)), "nothing was exported");
                string xml = File.ReadAllText(path);
                Assert.Contains("<RaceHubSteeringWheelProfile", xml);
                // A fresh wheel exports Range as its left clutch mode.
                Assert.Contains("<ClutchModeLeft>Range</ClutchModeLeft>", xml);

                // Rotary and left clutch modes are rewritten in the exported XML so that an
                // applied import can be told apart from the current settings.
                File.WriteAllText(path, xml.Replace("<RotaryModes>Incremental</RotaryModes>", "<RotaryModes>Absolute</RotaryModes>")
                    .Replace("<ClutchModeLeft>Range</ClutchModeLeft>", "<ClutchModeLeft>Split</ClutchModeLeft>"));
                SFB.StandaloneFileBrowser.NextOpenPaths = new[] { path };
                Click("ImportButton");
                Accept();
                // After the import is accepted, every rotary reads 1 and the left paddle reads
                // Split.
                Assert.True(Until(() => fake.RotaryModes.All(x => x == 1) && fake.ClutchModes[0] == (byte)PaddleMode.Split), "the imported modes were not applied");
            }, false);
        }

        [Fact]
        public void AnImportedProfileIsAppliedAgainWhenTheWheelIsPluggedInAgain()
        {
            string path = Path.Combine(Path.GetTempPath(), "imported wheel profile.xml");
            WithWheel(new FakeSteeringWheel("WHEELTESTA"), () =>
            {
                SFB.StandaloneFileBrowser.NextSavePath = path;
                Click("ExportButton");
                Assert.True(Until(() => File.Exists(path)), "nothing was exported");
                // Only the rotary mode is changed before the import.
                File.WriteAllText(path, File.ReadAllText(path).Replace("<RotaryModes>Incremental</RotaryModes>", "<RotaryModes>Absolute</RotaryModes>"));
                SFB.StandaloneFileBrowser.NextOpenPaths = new[] { path };
                Click("ImportButton");
                Accept();
                // The import must also land in the default profile file, which is the file a later
                // plug-in reads.
                Assert.True(Until(() => File.ReadAllText(ProfilePath).Contains("<RotaryModes>Absolute</RotaryModes>")), "the imported profile was not kept");
            });

            var replugged = new FakeSteeringWheel("WHEELTESTA");
            // Same serial with the screen left closed: the modes can only come from the kept
            // profile.
            WithWheel(replugged, () => Assert.True(Until(() => replugged.RotaryModes.All(x => x == 1)), "the imported modes were not applied again"), false);
        }
    }
}
