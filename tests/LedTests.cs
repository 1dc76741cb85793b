using System;
using System.IO;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using StandInGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowsNative;
using Xunit;
using static Tests.ProgramRun;
using DrawingColor = System.Drawing.Color;

namespace Tests
{
    public class LedTests
    {
        /// <summary>
        /// Finds a component by object name, inactive objects included; Single throws unless the
        /// name is unique.
        /// </summary>
        private static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>(true).Single(c => c.name == name);

        private static void DeleteProfiles()
        {
            // With the LED profile folder gone, the next start uses defaults, which the tests see
            // as a pedal, handbrake and shifter base colour of 255, 123, 0.
            string path = ProfileFolders.profileFolderAppdata + "/LED";
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>Whether every LED frame sent so far holds the colour.</summary>
        private static bool AllLeds(DrawingColor[] leds, int r, int g, int b) =>
            leds.Length > 0 && leds.All(c => Math.Abs(c.R - r) <= 2 && Math.Abs(c.G - g) <= 2 && Math.Abs(c.B - b) <= 2);

        /// <summary>Starts the program, plugs the fake devices in, waits until they connect and opens the LED screen.</summary>
        private static void Run(Action during, params object[] fakes)
        {
            using (new ProgramRun())
            {
                User32.Window.Foreground = true;
                foreach (var fake in fakes)
                {
                    // Plug is called through reflection, so any fake with a public parameterless
                    // Plug method can be passed.
                    fake.GetType().GetMethod("Plug").Invoke(fake, null);
                }
                try
                {
                    // Waits until as many devices are connected as fakes were passed and the LED
                    // button has activated; a fake plugged later inside the body is not counted
                    // here.
                    Assert.True(Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.Count == fakes.Length
                        && Find<LeftPanelButton>("LeftButtonLEDCONFIG").activated, 1000), "the devices did not connect");
                    Find<Button>("LeftButtonLEDCONFIG").onClick.Invoke();
                    Assert.True(Until(() => Find<Transform>("ContentPanelLEDCONFIG").gameObject.activeInHierarchy), "the LED screen did not open");
                    // The test body runs with the LED screen open and every passed fake connected.
                    during();
                }
                finally
                {
                    foreach (var fake in fakes)
                    {
                        fake.GetType().GetMethod("Unplug").Invoke(fake, null);
                    }
                    // Waits for the device list to empty so the next run's count starts from zero;
                    // the result of this wait is not checked.
                    Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }

        [Fact]
        public void ThePedalColourReachesTheFramesAndThePedalsAndIsKeptAcrossAStart()
        {
            DeleteProfiles();
            var fake = new FakePedals("LEDPEDALS01");
            Run(() =>
            {
                // After DeleteProfiles the pedals start in the base colour 255, 123, 0.
                Assert.True(Until(() => AllLeds(fake.Leds, 255, 123, 0)), "no frames in the base colour");
                var picker = Find<LEDColorPickerHSV>("PedalColorPicker");
                // Blue picked at 0.5 reaches the frames as 0, 0, 128, about half of 255, while the
                // profile stores the full Color.blue.
                picker.SetColorAndPickerPositionFromRGB(Color.blue, false, 0.5f);
                // Releasing the pointer commits the pick; the frames do not change until then.
                picker.OnPointerUp(null);
                Assert.True(Until(() => AllLeds(fake.Leds, 0, 0, 128)), "no blue frames");
                // The pedals also receive the colour as their own RGB setting, not only in the LED
                // frames.
                Assert.True(Until(() => fake.Rgb == DrawingColor.FromArgb(0, 0, 128)), "the pedals' colour was not set");
                Assert.Equal(Color.blue, ProfileManagerHandler.LED.GetCurrentProfileSerializablesSingle().deviceDefaultColor.Single(c => c.Key == SimDeviceType.Pedal).Val);

                // Turning the pedal LEDs off sends black frames; turning them back on and pressing
                // the default-colour button returns them to the base colour.
                Find<ToggleButtonHandler>("PedalLedToggle").SetButtonState(false);
                Assert.True(Until(() => AllLeds(fake.Leds, 0, 0, 0)));
                Find<ToggleButtonHandler>("PedalLedToggle").SetButtonState(true);
                Find<Button>("PedalDefaultColor").onClick.Invoke();
                Assert.True(Until(() => AllLeds(fake.Leds, 255, 123, 0)));
                // Blue is picked again so that it is the colour saved for the next start.
                picker.SetColorAndPickerPositionFromRGB(Color.blue, false, 0.5f);
                picker.OnPointerUp(null);
                Assert.True(Until(() => AllLeds(fake.Leds, 0, 0, 128)));
            }, fake);
            // A new process starts with the pedals' first base colour.
            LedMediatorPedals.BaseColor = new Color(1f, 123f / 255f, 0f);
            // The second Run uses pedals with the same identifier and expects the saved blue, not
            // the base colour just restored.
            var again = new FakePedals("LEDPEDALS01");
            Run(() => Assert.True(Until(() => AllLeds(again.Leds, 0, 0, 128)), "the colour was not kept"), again);
        }

        [Fact]
        public void TheHandbrakeShowsItsInputBarAndTheWheelbaseStripsTheBaseColour()
        {
            DeleteProfiles();
            var handbrake = new FakeHandbrake("LEDHANDBRAKE1");
            var wheelbase = new FakeWheelbase("LEDWHEELBASE1");
            Run(() =>
            {
                // The base colour is the one an earlier start in this process may have picked: every strip has it, and it is lit.
                Assert.True(Until(() => wheelbase.Leds.Length > 0 && wheelbase.Leds.All(c => c == wheelbase.Leds[0]) && wheelbase.Leds[0].R + wheelbase.Leds[0].G + wheelbase.Leds[0].B > 0),
                    "the wheelbase strips are not in one base colour");
                // The handbrake has no saved profile either, so it starts in the default base
                // colour.
                Assert.True(Until(() => AllLeds(handbrake.Leds, 255, 123, 0)), "the handbrake is not in the base colour");

                // With the input bar on, pin 0 at ushort.MaxValue fills the handbrake's LEDs in
                // red, and 0 empties them to black.
                Find<ToggleButtonHandler>("toggleHandbrakeInput").SetButtonState(true);
                handbrake.Pin(0).Input = ushort.MaxValue;
                Assert.True(Until(() => AllLeds(handbrake.Leds, 255, 0, 0)), "the input bar is not full");
                handbrake.Pin(0).Input = 0;
                Assert.True(Until(() => AllLeds(handbrake.Leds, 0, 0, 0)), "the input bar is not empty");
            }, handbrake, wheelbase);
        }

        /// <summary>Chooses the idle effect in the idle sub-panel's dropdown.</summary>
        private static void ChooseIdle(DeviceIdleModeEffect effect) =>
            Find<DropDownMenuHandler>("IdleDropdown").GetComponentsInChildren<DropDownMenuItem>(true)
                .Single(i => i.GetComponentInChildren<TMP_Text>(true).text == effect.ToString()).button.onClick.Invoke();

        [Fact]
        public void TheIdleEffectAndAGameSetTheLedStates()
        {
            var fake = new FakePedals("LEDPEDALS02");
            Run(() =>
            {
                // The pedals' frame in the no-effect idle state is kept as the base colour to
                // compare with once the game runs.
                Assert.True(Until(() => LedMediatorMaster.MediatorStateCurrent == LedMediatorState.IdleNoEffects && fake.Leds.Length > 0));
                var baseColour = fake.Leds[0];
                Find<Button>("ButtonledMediatorIdleMode").onClick.Invoke();
                Engine.Step(2);
                // The choice is saved to the LedIdleMode setting, and the SideColors effect object
                // becomes active under the Idle state; None returns to IdleNoEffects.
                ChooseIdle(DeviceIdleModeEffect.SideColors);
                Assert.Equal(DeviceIdleModeEffect.SideColors, SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode));
                Assert.True(Until(() => LedMediatorMaster.MediatorStateCurrent == LedMediatorState.Idle && Find<Transform>("IdleEffectSideColors").gameObject.activeSelf));
                ChooseIdle(DeviceIdleModeEffect.None);
                Assert.True(Until(() => LedMediatorMaster.MediatorStateCurrent == LedMediatorState.IdleNoEffects && !Find<Transform>("IdleEffectSideColors").gameObject.activeSelf));

                using (var game = new StandInGame("gridlegends", GlobalData.GetUDPinfo(Sim_ID.GridL).UDP_Port))
                {
                    // Packets are resent until the LED master enters the Game state; the pedals
                    // must then show the base colour recorded in idle.
                    Assert.True(Until(() =>
                    {
                        game.Send(new CodemastersPacket { Speed = 20, Rpm = 3000, Gear = 2 }.ToBytes());
                        return LedMediatorMaster.MediatorStateCurrent == LedMediatorState.Game;
                    }, 1000), "no game state");
                    Assert.True(Until(() => AllLeds(fake.Leds, baseColour.R, baseColour.G, baseColour.B)));
                    game.Exit();
                }
            }, fake);
        }

        [Fact]
        public void TheSelectorSwitchesTheDevicePanelsAndTheBrightnessRowsFollowTheDevices()
        {
            var pedals = new FakePedals("LEDPEDALS03");
            var wheelbase = new FakeWheelbase("LEDWHEELBASE2");
            var taken = new System.Collections.Concurrent.ConcurrentDictionary<SimDeviceType, bool>();
            // Each device type maps to whether its last change event was an addition, so a device
            // that was taken and then dropped reads false.
            EventHandler<DeviceChangedEventArgs> onTaken = (s, e) => taken[e.deviceIdentifier.DeviceType] = e.eventType == DeviceChangedEventType.Added;
            // The handler is attached to a static event and removed in finally so it does not
            // outlive this test.
            GlobalDeviceManager.MediatorDeviceChangedEvent += onTaken;
            try
            {
                Run(() =>
                {
                    // Whichever device shows first, the wheelbase is selected, then the pedals, once both
                    // masters took their device (each one taken shows its own panel). The selector counts
                    // the devices with LEDs as its panel opens, so it is opened again once both are known.
                    Assert.True(Until(() => taken.TryGetValue(SimDeviceType.Wheelbase, out bool w) && w && taken.TryGetValue(SimDeviceType.Pedal, out bool p) && p
                        && WheelbaseDataMediator.GetCurrentSimSportsWheelbase().HasLEDs() && MediatorPedalsMaster.CurrentPedal.HasLEDs()), "the masters did not take both devices");
                    Find<Button>("ButtonledMediatorBrightness").onClick.Invoke();
                    Engine.Step(2);
                    Find<Button>("ButtonledMediatorBase").onClick.Invoke();
                    Engine.Step(2);
                    // The wheelbase toggle shows only the wheelbase panel; the pedal toggle then
                    // swaps the two panels.
                    Find<ToggleButtonDataHandler>("ToggleWheelbase").toggleButton.isOn = true;
                    Assert.True(Until(() => Find<Transform>("PanelWheelbase").gameObject.activeSelf && !Find<Transform>("PanelPedal").gameObject.activeSelf));
                    Engine.Step(2);
                    Find<ToggleButtonDataHandler>("TogglePedal").toggleButton.isOn = true;
                    Assert.True(Until(() => Find<Transform>("PanelPedal").gameObject.activeSelf && !Find<Transform>("PanelWheelbase").gameObject.activeSelf));

                    Find<Button>("ButtonledMediatorBrightness").onClick.Invoke();
                    // Only rows for the connected devices with LEDs are shown: pedals and
                    // wheelbase, but not handbrake or wheel buttons.
                    Assert.True(Until(() => Find<Transform>("BrightnessPEDALS").gameObject.activeSelf && Find<Transform>("BrightnessWHEELBASE").gameObject.activeSelf
                        && !Find<Transform>("BrightnessHANDBRAKE").gameObject.activeSelf && !Find<Transform>("BrightnessSTEERINGWHEEL_BUTTONS").gameObject.activeSelf));
                    var slider = Find<Transform>("BrightnessPEDALS").GetComponentInChildren<SliderHandler>(true);
                    slider.SetSliderValue(1f);
                    // With the slider at 1 the brightness is full; five more frames pass before
                    // the pedals' first LED is recorded as the full colour.
                    Assert.True(Until(() => pedals.Leds.Length > 0 && LedMediatorPedals.BrightnessLeds == 1f));
                    Engine.Step(5);
                    var full = pedals.Leds[0];
                    slider.SetSliderValue(0.5f);
                    // Expected frames are the full colour times the new scale, truncated; at a
                    // scale of 0.5, a channel of 255 would be expected near 127.
                    float scale = LedMediatorPedals.BrightnessLeds;
                    Assert.True(scale < 1f);
                    Assert.True(Until(() => AllLeds(pedals.Leds, (int)(full.R * scale), (int)(full.G * scale), (int)(full.B * scale))));
                }, pedals, wheelbase);
            }
            finally
            {
                GlobalDeviceManager.MediatorDeviceChangedEvent -= onTaken;
            }
        }

        [Fact]
        public void PedalsWithoutLedsLeaveTheWheelbasePanelShown()
        {
            // The sixth override byte sets the pedals' LED layout to LedLayoutNone, so these
            // pedals report no LEDs.
            var pedals = new FakePedals("LEDPEDALS05") { MechOverrides = new byte[] { 0, 0, 0, 0, 0, (byte)QuavaVex.SimSportsDevices.Devices.Pedals.PedalLedLayoutType.LedLayoutNone } };
            try
            {
                // Only the wheelbase is passed to Run, so Run waits for one device, and the pedals
                // are plugged inside the body.
                Run(() =>
                {
                    Find<Button>("ButtonledMediatorBase").onClick.Invoke();
                    Assert.True(Until(() => Find<Transform>("PanelWheelbase").gameObject.activeSelf), "the wheelbase panel is not shown");
                    pedals.Plug();
                    Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal != null && MediatorPedalsMaster.CurrentPedal.connected, 1000), "the pedals did not connect");
                    // Ten frames let the LED screen react to the new pedals before the panels are
                    // checked.
                    Engine.Step(10);
                    Assert.False(MediatorPedalsMaster.CurrentPedal.HasLEDs());
                    Assert.True(Find<Transform>("PanelWheelbase").gameObject.activeSelf && !Find<Transform>("PanelPedal").gameObject.activeSelf,
                        "the pedals without LEDs took the wheelbase's panel");
                }, new FakeWheelbase("LEDWHEELBASE3"));
            }
            finally
            {
                // Run unplugs only the fakes passed to it, so these pedals are unplugged here.
                pedals.Unplug();
            }
        }

        [Fact]
        public void TheCarAssistMenuIsSavedInTheLedProfileAndKeptAcrossAStart()
        {
            DeleteProfiles();
            // These lambdas look up the current profile, the ABS menu item and its pedal toggle
            // again on every call, instead of holding objects from an earlier moment.
            var profile = new Func<ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables>>(() => ProfileManagerHandler.LED.GetCurrentProfile());
            var abs = new Func<LedMenuItemHandler>(() => Find<Transform>("ledMediatorCarAssists").GetComponentsInChildren<LedMenuItemHandler>(true)
                .Single(i => i.gameDataIdentifier == Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.AbsActive));
            var toggle = new Func<ToggleButtonHandler>(() => abs().listOfToggles.Single(t => t.Key == SimDeviceType.Pedal).Val);
            // Whether the LED profile file holds the pedals' ABS effect on.
            var saved = new Func<bool>(() => Directory.GetFiles(ProfileFolders.profileFolderAppdata + "/LED", "*.json").Any(f =>
                JsonUtility.FromJson<ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables>>(File.ReadAllText(f))
                    .GetSerializables().Any(s => s.GameDataIdentifiers[0] == GameDataIdentifier.AbsActive && s.SimDeviceType == SimDeviceType.Pedal && s.state)));
            Run(() =>
            {
                Find<Button>("ButtonledMediatorCarAssists").onClick.Invoke();
                Engine.Step(2);
                // The pedals' ABS toggle starts off, and it is shown and clickable.
                Assert.True(toggle().gameObject.activeInHierarchy && toggle().button.interactable && !toggle().GetButtonState(), "the ABS item's pedal toggle is not shown off");
                toggle().button.onClick.Invoke();
                // Until polls the file, so the saved state has to reach disk without any further
                // action from the test.
                Assert.True(Until(saved), "the LED profile file does not hold the ABS effect on");
                // Three more choices are saved to be read back later: all-LEDs flag mode, the
                // handbrake input toggle and OSP colour index 2.
                Find<RadioButtonHandler>("RadioAllLeds").button.onClick.Invoke();
                Find<ToggleButtonHandler>("toggleHandbrakeInput").button.onClick.Invoke();
                Find<LEDSelectorGroup>("ColorSelectorShifterOSP").GetComponentsInChildren<LEDSelectorHandler>(true)[2].GetComponent<Button>().onClick.Invoke();
                Engine.Step(2);
            }, new FakePedals("LEDPEDALS04"));
            // A second start with pedals of the same identifier must restore all four choices from
            // the saved profile and show them on the menu.
            Run(() =>
            {
                Assert.True(saved());
                Assert.Equal((int)FlagModeStates.AllLeds, profile().TryGetIntKey<CarAssistMenuStates>(CarAssistMenuStates.FLAGLEDMODEALL));
                Assert.True(profile().GetBoolKey<CarAssistMenuStates>(CarAssistMenuStates.HANDBRAKEINPUT));
                Assert.Equal(2, profile().TryGetIntKey<CarAssistMenuStates>(CarAssistMenuStates.SHIFTEROSPCOLOR));
                Assert.True(Until(() => toggle().GetButtonState()));
                Assert.True(Find<ToggleButtonHandler>("toggleHandbrakeInput").GetButtonState());
                Assert.Equal((int)FlagModeStates.AllLeds, Find<RadioButtonGroup>("FlagModes").GetCurrentIndex());
            }, new FakePedals("LEDPEDALS04"));
        }

        /// <summary>Starts the program with the fake wheel plugged in and waits until the wheel LED mediator has it.</summary>
        private static void WithWheel(FakeSteeringWheel fake, Action during, bool warningAnswered = true)
        {
            // warningAnswered is passed on to ProgramRun; the RPM test passes false so the warning
            // starts unanswered.
            using (new ProgramRun(warningAnswered: warningAnswered))
            {
                User32.Window.Foreground = true;
                fake.Plug();
                try
                {
                    // Both the device list and the wheel master must have the wheel before the
                    // body runs.
                    Assert.True(Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.Values.OfType<SimSportsSteeringWheel>().Any()
                        && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null, 1000), "the wheel did not connect");
                    during();
                }
                finally
                {
                    fake.Unplug();
                    Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }

        /// <summary>Whether the wheel's LEDs show each RPM light lit in its active colour when the value reaches its limit, else off.</summary>
        private static bool RpmLights(FakeSteeringWheel fake, float rpm)
        {
            // The frame is read once so every LED is compared against the same snapshot.
            var leds = fake.Leds;
            var wheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            // The preset and game-controlled modes light the wheel's own limits, the colour mode the profile's.
            var lights = LedMediatorSteeringWheel.RpmLedControlMode == QuavaVex.Services.SteeringWheel.RpmLedControlMode.Color ? wheel.HIODevice.LEDsRPM : wheel.LedDataHolder.GetRpmLedGroupAutoControl();
            // At least one light must be lit and one dark, so an RPM that lights all or none never
            // matches. Each LED of a lit light must be within 8 per channel of its active colour,
            // and each LED of an unlit light within 8 of black.
            return lights.Any(l => rpm >= l.ActiveLimit) && lights.Any(l => rpm < l.ActiveLimit) && lights.All(l => l.HIO_LEDs.All(led =>
            {
                var expected = rpm >= l.ActiveLimit ? (Color32)l.ColorActive : new Color32(0, 0, 0, 255);
                var c = leds[led.IndexInternal];
                return Math.Abs(c.R - expected.r) <= 8 && Math.Abs(c.G - expected.g) <= 8 && Math.Abs(c.B - expected.b) <= 8;
            }));
        }

        [Fact]
        public void TheWheelRpmLightsFollowTheGameOnceTheWarningIsAccepted()
        {
            var fake = new FakeSteeringWheel("LEDWHEEL02");
            WithWheel(fake, () =>
            {
                // Unanswered: the saved answer of an earlier start is taken back.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, false);
                using (var game = new StandInGame("grid2", GlobalData.GetUDPinfo(Sim_ID.Grid2).UDP_Port))
                {
                    var packet = new CodemastersPacket { Speed = 30, Rpm = 6000, Gear = 3 }.ToBytes();
                    float Rpm() => Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataFloat(
                        Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.RpmNormalized);
                    Assert.True(Until(() =>
                    {
                        game.Send(packet);
                        // A normalized RPM above 0.5 shows that the packet's 6000 RPM was read,
                        // not merely that a game is running.
                        return LedMediatorMaster.MediatorStateCurrent == LedMediatorState.Game && Rpm() > 0.5f;
                    }, 1000), "no game state " + LedMediatorMaster.MediatorStateCurrent + " " + Rpm() + " " + GlobalData.IsASimRunning);
                    // Twenty frames in the Game state with the warning unanswered must leave every
                    // wheel LED dark.
                    Engine.Step(20);
                    Assert.True(fake.Leds.All(c => c.R + c.G + c.B == 0), "a wheel frame was sent before the warning was accepted");

                    // The warning dialog's Ok button is used if it is on screen; otherwise the
                    // setting is accepted directly.
                    var ok = UnityEngine.Object.FindObjectsOfType<ButtonSerializedValues>().SingleOrDefault(b => b.buttonText.text == "Ok");
                    if (ok != null)
                    {
                        ok.GetComponent<Button>().onClick.Invoke();
                    }
                    else
                    {
                        SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
                    }
                    Assert.True(Until(() =>
                    {
                        game.Send(packet);
                        // Each poll resends the packet and checks the lights against the
                        // normalized RPM that the game data reports at that moment.
                        return RpmLights(fake, Rpm());
                    }, 500), "the RPM lights do not follow the game");
                    // At 8000 RPM the first 15 LEDs of the frame must all be lit.
                    packet = new CodemastersPacket { Speed = 30, Rpm = 8000, Gear = 3 }.ToBytes();
                    Assert.True(Until(() =>
                    {
                        game.Send(packet);
                        return fake.Leds.Take(15).All(c => c.R + c.G + c.B > 0);
                    }, 500), "the RPM lights are not all lit at the game's maximum RPM");
                    game.Exit();
                }
            }, false);
        }

        [Fact]
        public void AFlagFromTheGameLightsTheWheelsSixFlagLedsInTheItemsColoursOnlyWhileItsToggleIsOn()
        {
            DeleteProfiles();
            var fake = new FakeSteeringWheel("LEDWHEEL03");
            WithWheel(fake, () =>
            {
                Find<Button>("LeftButtonLEDCONFIG").onClick.Invoke();
                Assert.True(Until(() => Find<Transform>("ContentPanelLEDCONFIG").gameObject.activeInHierarchy), "the LED screen did not open");
                Find<Button>("ButtonledMediatorCarAssists").onClick.Invoke();
                Engine.Step(2);
                // The all-LEDs flag mode is chosen before the green-flag toggle is looked for.
                Find<RadioButtonHandler>("RadioAllLeds").button.onClick.Invoke();
                Engine.Step(5);
                // The wheel's green-flag item and toggle, found again as each change rebuilds the menu, and its effect's state.
                var item = new Func<LedMenuItemHandler>(() => Find<Transform>("ledMediatorCarAssists").GetComponentsInChildren<LedMenuItemHandler>(true)
                    .Single(i => i.gameDataIdentifier == GameDataIdentifier.FlagGreen && i.listOfToggles.Any(t => t.Key == SimDeviceType.SteeringWheel)));
                var toggle = new Func<ToggleButtonHandler>(() => item().listOfToggles.Single(t => t.Key == SimDeviceType.SteeringWheel).Val);
                var effect = new Func<bool>(() => LEDEffectService.GetLEDEffectIdentifiers().Single(x => x.Serializables.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS
                    && x.Serializables.SimDeviceType == SimDeviceType.SteeringWheel && x.Serializables.GameDataIdentifiers[0] == GameDataIdentifier.FlagGreen).Serializables.state);
                // The wheel's green-flag toggle starts off, and it is shown and clickable.
                Assert.True(toggle().gameObject.activeInHierarchy && toggle().button.interactable && !toggle().GetButtonState(), "the green-flag toggle is not shown off");
                toggle().button.onClick.Invoke();
                Engine.Step(5);
                // The item's colours are read once its toggle is on; flag LED i is expected in
                // colour i modulo their count, so with two colours the six LEDs alternate.
                var colours = item().colorsToSet.Select(c => (Color32)c).ToList();
                Assert.NotEmpty(colours);
                // The brightness sub-panel shows the flag lights on while open and puts their state back as it is left.
                Find<Button>("ButtonledMediatorBrightness").onClick.Invoke();
                Engine.Step(2);
                Find<Button>("ButtonledMediatorCarAssists").onClick.Invoke();
                Assert.True(Until(() => toggle().GetButtonState() && effect()), "the green-flag toggle does not show its effect's state");

                using (var game = new StandInGame("F1_2020", GlobalData.GetUDPinfo(Sim_ID.F1_2020).UDP_Port))
                {
                    // The packets carry a flag that the game data reads as green; FrameId is
                    // raised after each frame is sent so consecutive frames differ.
                    var packets = new F1Packets { Format = 2020, Speed = 250, Rpm = 5000, Gear = 6, Flag = 1 };
                    var flagLeds = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().HIODevice.LEDsFlag;
                    // The check in Lit covers exactly six flag LEDs.
                    Assert.Equal(6, flagLeds.Count);
                    // Whether the game's green flag shows on the six flag LEDs in the item's colours.
                    bool Lit()
                    {
                        foreach (byte[] packet in packets.Frame())
                        {
                            game.Send(packet);
                        }
                        packets.FrameId++;
                        var leds = fake.Leds;
                        return flagLeds.Select((flag, i) => (flag, colour: colours[i % colours.Count]))
                            .All(x => x.flag.HIO_LEDs.All(led => Math.Abs(leds[led.IndexInternal].R - x.colour.r) <= 8
                                && Math.Abs(leds[led.IndexInternal].G - x.colour.g) <= 8 && Math.Abs(leds[led.IndexInternal].B - x.colour.b) <= 8));
                    }
                    bool Green() => GameDataMediator.GetGameDataBool(GameDataIdentifier.FlagGreen);
                    // Both the LEDs and the game data must show green, so dark LEDs later can be
                    // traced to the toggle and not to a missing flag.
                    Assert.True(Until(() => Lit() && Green(), 500), "the flag LEDs do not show the green flag");
                    toggle().button.onClick.Invoke();
                    // With the toggle off the game still reports green, yet the LEDs stop matching
                    // and the effect's state is off.
                    Assert.True(Until(() => !Lit() && Green() && !effect(), 500), "the flag LEDs show the green flag with its toggle off");
                    game.Exit();
                }
            });
        }

        [Fact]
        public void AfterSimHubModeTheAllLedsModeLeavesTheWheelsFlagTogglesClickable()
        {
            DeleteProfiles();
            var fake = new FakeSteeringWheel("LEDWHEEL05");
            WithWheel(fake, () =>
            {
                Find<Button>("LeftButtonLEDCONFIG").onClick.Invoke();
                Assert.True(Until(() => Find<Transform>("ContentPanelLEDCONFIG").gameObject.activeInHierarchy), "the LED screen did not open");
                Find<Button>("ButtonledMediatorCarAssists").onClick.Invoke();
                Engine.Step(2);
                // The radio named RadioSimHub is chosen, then all LEDs again; the green-flag
                // toggle must end up shown and interactable.
                Find<RadioButtonHandler>("RadioSimHub").button.onClick.Invoke();
                Engine.Step(5);
                Find<RadioButtonHandler>("RadioAllLeds").button.onClick.Invoke();
                Engine.Step(5);
                var toggle = Find<Transform>("ledMediatorCarAssists").GetComponentsInChildren<LedMenuItemHandler>(true)
                    .Single(i => i.gameDataIdentifier == GameDataIdentifier.FlagGreen && i.listOfToggles.Any(t => t.Key == SimDeviceType.SteeringWheel))
                    .listOfToggles.Single(t => t.Key == SimDeviceType.SteeringWheel).Val;
                Assert.True(toggle.gameObject.activeInHierarchy && toggle.button.interactable, "the green-flag toggle stays locked after SimHub mode");
            });
        }

        [Fact]
        public void TheShifterShowsTheOspColourAtTheWheelsShiftPoint()
        {
            DeleteProfiles();
            var wheel = new FakeSteeringWheel("LEDWHEEL04");
            var shifter = new FakeShifter("LEDSHIFTER1");
            Run(() =>
            {
                Find<Button>("ButtonledMediatorCarAssists").onClick.Invoke();
                Engine.Step(2);
                var colours = Find<LEDSelectorGroup>("ColorSelectorShifterOSP");
                // Picks OSP colour index 2, then reads the colour of the single selected handler.
                colours.GetComponentsInChildren<LEDSelectorHandler>(true)[2].GetComponent<Button>().onClick.Invoke();
                var osp = (Color32)colours.GetAllSelectedHandlers().Single().GetCurrentColor();
                // A black OSP colour would be indistinguishable from LEDs that are off, so it is
                // ruled out first.
                Assert.True(osp.r + osp.g + osp.b > 0, "no OSP colour");
                // Before any game data arrives the shifter shows the default base colour.
                Assert.True(Until(() => AllLeds(shifter.Leds, 255, 123, 0)), "the shifter is not in the base colour");
                using (var game = new StandInGame("grid2", GlobalData.GetUDPinfo(Sim_ID.Grid2).UDP_Port))
                {
                    // The maximum RPM in a gear below the top one is the wheel's shift point.
                    var packet = new CodemastersPacket { Speed = 30, Rpm = 8000, Gear = 3 }.ToBytes();
                    // Each poll resends the 8000 RPM packet until the shifter's frames carry the
                    // OSP colour.
                    Assert.True(Until(() =>
                    {
                        game.Send(packet);
                        return AllLeds(shifter.Leds, osp.r, osp.g, osp.b);
                    }, 500), "the shifter does not show the OSP colour");
                    game.Exit();
                }
            }, wheel, shifter);
        }
    }
}
