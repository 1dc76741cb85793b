/*
 * Drives the display screen through a fake wheel and a fake display. WithDisplay starts a
 * ProgramRun, plugs both, waits until the display mediators hold the display, runs one test body
 * and unplugs them. Most bodies act through the scene, clicking buttons, pressing toggles or
 * picking dropdown items found by object name. Results are read from the fake (brightness,
 * backlight, frames, flags), from the last child of displayCanvasRender, which Shown takes as the
 * layout on view, and from the saved display profile. StandInGame sends Codemasters or F1 packets
 * so layouts and notifications react to game data.
 */
using System;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using MadWizard.WinUSBNet;
using Mediators.Display;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using StandInGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class DisplayTests
    {
        /// <summary>
        /// Searches every Transform, inactive ones included, and throws if none has the name, so a
        /// renamed scene object fails the test here.
        /// </summary>
        private static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;

        private static void Click(string name) => Named(name).GetComponent<Button>().onClick.Invoke();

        /// <summary>The name of the layout the display shows.</summary>
        private static string Shown()
        {
            Transform render = Named("displayCanvasRender").transform;
            // Layouts are added as children of the render canvas and the newest is on view; with
            // no child nothing is shown and the result is null.
            return render.childCount == 0 ? null : render.GetChild(render.childCount - 1).GetComponent<DisplayLayout>().LayoutName;
        }

        private static void Press(string toggle) => Named(toggle).GetComponent<ToggleButtonHandler>().button.onClick.Invoke();

        /// <summary>
        /// Finds the item among the dropdown selector's children, inactive ones included, by its
        /// text and clicks its button; Single throws on a missing or repeated item.
        /// </summary>
        private static void Pick(string dropdown, string item) => Named(dropdown).GetComponent<DropDownMenuHandler>().dropDownItemSelector
            .GetComponentsInChildren<DropDownMenuItem>(true).Single(x => x.menuItemTextString == item).button.onClick.Invoke();

        /// <summary>
        /// The tests compare these values before and after an action to tell whether the action was
        /// saved.
        /// </summary>
        private static DefaultDisplaySerializables Saved() => ProfileManagerHandler.Display.GetCurrentProfileSerializablesSingle();

        private static void OpenScreen()
        {
            // The two frames let the screen's panel open before the test looks at it.
            Click("LeftButtonDISPLAY");
            Engine.Step(2);
        }

        /// <summary>Starts the program, plugs the wheel with display and the display, waits until the display master has the display, runs the test and unplugs both.</summary>
        private static void WithDisplay(string serial, Action<FakeDisplay> test, bool keepProfiles = false)
        {
            var wheel = new FakeSteeringWheel("WHEEL" + serial, 0xF400);
            var fake = new FakeDisplay("DISPL" + serial);
            Assert.NotNull(SettingsDirectory); // no fakes but the test's (ProgramRun's FAKE_DEVICES)
            Start.Program.RegisterScenes(); // the profile folder is under the product's data path
            // Deleting the Display profile folder makes the run start from the default profile;
            // keepProfiles leaves it so a second run can see what the first saved.
            string profiles = ProfileFolders.profileFolderAppdata + "/Display";
            if (!keepProfiles && System.IO.Directory.Exists(profiles))
                System.IO.Directory.Delete(profiles, true);
            // Set in finally but asserted after it: if the test body threw, that exception
            // propagates and this check is skipped, so the real failure is not hidden.
            bool removed = false;
            using (new ProgramRun())
            {
                wheel.Plug();
                fake.Plug();
                try
                {
                    // Both the master and the layout mediator must refer to the same display
                    // before the body runs.
                    Assert.True(Until(() => MediatorDisplayMaster.SimSportsDisplay != null && MediatorDisplayLayout.display == MediatorDisplayMaster.SimSportsDisplay, 600), "the display did not connect");
                    Until(() => false, 10); // a device connecting closes the open screen a frame later
                    test(fake);
                }
                finally
                {
                    fake.Unplug();
                    wheel.Unplug();
                    // The next run starts without them, whether or not this one passed.
                    removed = Until(() => MediatorDisplayMaster.SimSportsDisplay == null && !GlobalDeviceManager.ConnectedSimSportsDevices.Any(), 500);
                }
                Assert.True(removed, "the display was not removed");
            }
        }

        [Fact]
        public void TheDisplayConnectsWithItsWheelTakesTheProfilesBrightnessAndOpensItsScreen()
        {
            bool added = false;
            // Subscribed before WithDisplay starts the program so the display's Added event cannot
            // be missed; |= keeps the flag true once seen.
            EventHandler<DeviceChangedEventArgs> onAdded = (s, e) => added |= e.deviceIdentifier.DeviceType == SimDeviceType.Display && e.eventType == DeviceChangedEventType.Added;
            GlobalDeviceManager.MediatorDeviceChangedEvent += onAdded;
            try
            {
                WithDisplay("TEST01", fake =>
                {
                    Assert.True(added, "no Added event");
                    // 1000 is full brightness, the value of the default profile that WithDisplay
                    // arranged by deleting the saved ones.
                    Assert.True(Until(() => fake.Brightness == 1000), $"the brightness {fake.Brightness} is not the profile's (full)");
                    OpenScreen();
                    Assert.True(Named("ContentPanelDISPLAY").activeInHierarchy);
                });
            }
            finally
            {
                // The event is static, so without this the handler would keep running in later
                // tests.
                GlobalDeviceManager.MediatorDeviceChangedEvent -= onAdded;
            }
        }
    
        [Fact]
        public void TheDisplayGetsWholeFramesAndNoneWhileTheScreenIsOff()
        {
            WithDisplay("TEST02", fake =>
            {
                Assert.True(Until(() => fake.Frames >= 2), "no frames arrived");
                // Compared as ints across all FakeDisplay.PacketCount packets, so a frame with a
                // missing or extra packet fails as well as one with a wrong flag.
                Assert.Equal(Enumerable.Range(0, FakeDisplay.PacketCount).Select(i => i == 46 ? 1 : 0), fake.LastFlags.Select(x => (int)x));
                Assert.True(fake.LastFrame.All(x => x == 0));

                Press("ScreenOnOffToggle");
                Assert.True(Until(() => !fake.Backlight), "the backlight stayed on");
                // The condition never holds, so Until only lets the program run on: first so a
                // frame under way can finish, then for a longer span in which the frame count must
                // not change.
                Until(() => false, 10);
                int frames = fake.Frames;
                Until(() => false, 25);
                Assert.Equal(frames, fake.Frames);
            });
        }

        [Fact]
        public void TheDisplayShowsIdleReadyTheSelectedLayoutInGameAndIdleAfter()
        {
            WithDisplay("TEST03", fake =>
            {
                Assert.Equal("Idle", Shown());
                // The process name and the UDP port registered for GridA make the program detect a
                // running sim, which moves the display from Idle to Ready.
                using (var game = new StandInGame("GridAutosport", GlobalData.GetUDPinfo(Sim_ID.GridA).UDP_Port))
                {
                    Assert.True(Until(() => GlobalData.IsASimRunning && Shown() == "Ready", 500), $"{GlobalData.SimRunning} {Shown()}");
                    var packet = new CodemastersPacket { Speed = 30, Rpm = 6500, Gear = 3 }.ToBytes();
                    // The packet is resent on every poll; the layout expected is the selector's
                    // current index looked up in the layout name list.
                    Assert.True(Until(() =>
                    {
                        game.Send(packet);
                        return Shown() == MediatorDisplayLayout.GetLayoutNames()[Named("DisplayLayoutSelector").GetComponent<DisplayLayoutSelector>().GetCurrentIndex()];
                    }, 500), Shown());
                    // Once the game exits the display must fall back to Idle.
                    game.Exit();
                    Assert.True(Until(() => Shown() == "Idle", 500), Shown());
                }
            });
        }
    
        [Fact]
        public void APickedLayoutShowsIsSavedAndIsSelectedAgainAfterARestart()
        {
            WithDisplay("TEST04", fake =>
            {
                OpenScreen();
                // Endurance is at index 2 of the layout list, and the saved profile must record
                // both that index and the name.
                Pick("DisplayLayoutDropdown", "Endurance");
                Assert.True(Until(() => Shown() == "Endurance"), Shown());
                Assert.Equal((2, "Endurance"), (Saved().layoutIndex, Saved().layoutName));
            });
            // The second run keeps the profile folder, so the layout picked in the first run must
            // come back without being picked.
            WithDisplay("TEST04", fake =>
            {
                OpenScreen();
                Assert.True(Until(() => Shown() == "Endurance"), Shown());
            }, true);
        }

        [Fact]
        public void TheBrightnessSliderSetsTheDisplaysBrightnessAndItsDragEndSavesIt()
        {
            WithDisplay("TEST05", fake =>
            {
                OpenScreen();
                var slider = Named("Brightness").GetComponent<SliderHandler>();
                // Setting the value changes the device at once: 0.25 of the full 1000 is about
                // 250, hence the 240 to 260 window, while the saved value stays 1 until the
                // drag-end handler runs.
                slider.slider.value = 0.25f;
                Assert.True(Until(() => fake.Brightness > 240 && fake.Brightness < 260), fake.Brightness.ToString());
                Assert.Equal(1f, Saved().displayBrightness);
                slider.OnSliderValueChangedPointerUp();
                Assert.Equal(0.25f, Saved().displayBrightness, 3);
            });
        }

        [Fact]
        public void TheScreenOffShowsTheOffLayoutTurnsTheBacklightOffAndOnBringsBackTheBrightnessAndLayout()
        {
            WithDisplay("TEST06", fake =>
            {
                OpenScreen();
                // The first press turns the screen off, showing Off, putting out the backlight and
                // saving the state; the second must bring back Race at full brightness and save it
                // on.
                Press("ScreenOnOffToggle");
                Assert.True(Until(() => Shown() == "Off" && !fake.Backlight), Shown());
                Assert.False(Saved().displayBacklightState);
                Press("ScreenOnOffToggle");
                Assert.True(Until(() => Shown() == "Race" && fake.Backlight && fake.Brightness == 1000), $"{Shown()} {fake.Brightness}");
                Assert.True(Saved().displayBacklightState);
            });
        }

        [Fact]
        public void TheTogglesAreSavedAndANotificationTypeSwitchedOnShowsItsDemo()
        {
            WithDisplay("TEST07", fake =>
            {
                OpenScreen();
                // One press each switches these toggles off, as the saved false values show, since
                // a fresh profile has them on.
                foreach (string toggle in new[] { "rotationalElementsToggle", "flagNotificationToggle", "CarAssistNotificationToggle" })
                    Press(toggle);
                Assert.Equal((false, false, false), (Saved().rotationalElements, Saved().flagNotifications, Saved().carAssistNotifications));
                Transform demo = Named("displayCanvasRenderOverlayDemo").transform;
                // One frame lets any demo spawn; with all three off the demo overlay stays empty,
                // and switching car assist back on spawns its AbsActive demo as the first child.
                Engine.Step(1);
                Assert.Equal(0, demo.childCount);
                Press("CarAssistNotificationToggle");
                Engine.Step(1);
                Assert.Equal("Display Notification AbsActive", demo.GetChild(0).name);
                Assert.True(Saved().carAssistNotifications);
            });
        }
    
        [Fact]
        public void AChosenUnitIsSavedSetsTheGamesUnitAndALayoutSpawnedAfterShowsIt()
        {
            WithDisplay("TEST08", fake =>
            {
                OpenScreen();
                // The unit dropdowns are reached through the display settings button.
                Click("ButtonDisplaySettings");
                Pick("UnitsSPEED", "IMPERIAL");
                Pick("UnitsFUEL", "GALLONS");
                Pick("UnitsPRESSURE", "PSI");
                Pick("UnitsTEMPERATURE", "FAHRENHEIT");
                Assert.Equal((DisplaySettingDistanceUnits.IMPERIAL, DisplaySettingFuelUnits.GALLONS, DisplaySettingPressureUnits.PSI, DisplaySettingTemperatureUnits.FAHRENHEIT),
                    (Saved().DistanceUnit, Saved().FuelUnit, Saved().PressureUnit, Saved().TemperatureUnit));
                // The game's four unit keys are read from GlobalSimData and joined with spaces so
                // they compare as one string.
                Func<string> units = () => string.Join(" ", new[] { KeyShort.Unit_SPD, KeyShort.Unit_Fuel, KeyShort.Unit_Press, KeyShort.Unit_Temp }
                    .Select(key => GlobalSimData.GetValue_DataDictionary(key).ToString()));
                Assert.True(Until(() => units() == "mph gal psi °F"), units());

                // A layout spawned after the units changed must show them, so the Unit text fields
                // of the newest child are read.
                Pick("DisplayLayoutDropdown", "Practice");
                Engine.Step(2);
                Transform render = Named("displayCanvasRender").transform;
                Transform shown = render.GetChild(render.childCount - 1);
                Assert.Equal("IMPERIAL GALLONS PSI FAHRENHEIT", string.Join(" ", new[] { "SPEED", "FUEL", "PRESSURE", "TEMPERATURE" }
                    .Select(unit => shown.Find("Unit" + unit).GetComponent<TMPro.TMP_Text>().text)));
            });
        }

        [Fact]
        public void AFlagFromTheGameSpawnsAFlagNotificationOnlyWhileFlagNotificationsAreOn()
        {
            WithDisplay("TEST09", fake =>
            {
                Transform flags = Named("displayCanvasRenderOverlay").transform;
                using (var game = new StandInGame("F1_2020", GlobalData.GetUDPinfo(Sim_ID.F1_2020).UDP_Port))
                {
                    var packets = new F1Packets { Format = 2020, Speed = 250, Rpm = 11000, Gear = 6 };
                    // Sends one whole frame, advances the frame id and reports whether the game
                    // counts as connected; calling it inside Until keeps the game streaming while
                    // the condition is polled.
                    Func<bool> play = () =>
                    {
                        foreach (byte[] packet in packets.Frame())
                            game.Send(packet);
                        packets.FrameId++;
                        return GlobalData.ConnectionInfo == ConnectionState.Connected;
                    };
                    Assert.True(Until(play, 500), "the game did not connect");
                    // Flag notifications start on, so this press turns them off before the green
                    // flag is sent.
                    Press("flagNotificationToggle");
                    packets.Flag = 1;
                    Assert.True(Until(() => play() && GameDataMediator.GetGameDataBool(GameDataIdentifier.FlagGreen)), "no green flag");
                    // !play() stays false while connected, so frames keep flowing for the whole
                    // span, giving a notification time to appear, yet none must.
                    Until(() => !play(), 10);
                    Assert.Equal(0, flags.childCount);

                    // Switching notifications back on must spawn exactly one FlagGreen
                    // notification while the flag is still being sent.
                    Press("flagNotificationToggle");
                    Assert.True(Until(() => play() && flags.childCount == 1), "no flag notification");
                    Assert.Equal("Display Notification FlagGreen", flags.GetChild(0).name);
                }
            });
        }

        [Fact]
        public void ATapInTheForwardCornerGivesTheNextLayoutInTheBackCornerThePreviousAndALongPressShowsTheAreas()
        {
            WithDisplay("TEST10", fake =>
            {
                OpenScreen();
                // A tap is two Touch calls at one point with a short run of the program between
                // them.
                Action<ushort, ushort> tap = (x, y) =>
                {
                    fake.Touch(0x81, x, y);
                    Until(() => false, 5);
                    fake.Touch(0x82, x, y);
                };
                // The tap at x 760 must move forward to Practice and the one at x 40 back to Race,
                // the layout shown before.
                tap(760, 40);
                Assert.True(Until(() => Shown() == "Practice"), Shown());
                tap(40, 40);
                Assert.True(Until(() => Shown() == "Race"), Shown());

                // Held at the centre past the wait, the touch areas show; the release hides them
                // and must leave the layout as it was.
                fake.Touch(0x81, 400, 240);
                Assert.True(Until(() => Named("TouchAreas").activeSelf, 400), "the touch areas did not show");
                fake.Touch(0x82, 400, 240);
                Assert.True(Until(() => !Named("TouchAreas").activeSelf), "the touch areas stayed");
                Assert.Equal("Race", Shown());
            });
        }

        [Fact]
        public void AnActiveStateElementOfTheShownLayoutFollowsItsGameValue()
        {
            WithDisplay("TEST11", fake =>
            {
                using (var game = new StandInGame("GridAutosport", GlobalData.GetUDPinfo(Sim_ID.GridA).UDP_Port))
                {
                    // The messages read Speed 30 as 108 km/h and 5 as 18 km/h; fast resends this
                    // same object, so changing Speed changes what the game sends next.
                    var packet = new CodemastersPacket { Speed = 30, Rpm = 6500, Gear = 3 };
                    Func<bool> fast = () =>
                    {
                        game.Send(packet.ToBytes());
                        // fast holds only while Race is shown and an active FastIndicator is found
                        // under the render canvas.
                        Transform indicator = Named("displayCanvasRender").transform.GetComponentsInChildren<Transform>().LastOrDefault(x => x.name == "FastIndicator");
                        return Shown() == "Race" && indicator != null && indicator.gameObject.activeSelf;
                    };
                    Assert.True(Until(fast, 500), "the indicator did not show at 108 km/h");
                    packet.Speed = 5;
                    Assert.True(Until(() => !fast()), "the indicator stayed at 18 km/h");
                }
            });
        }
    }
}
