/*
 * UI tests of the gear shifter screen, driven by a fake USB shifter. OnShifterScreen starts the
 * program and plugs in the fake. It waits until the left panel's shifter button is active and the
 * mediator's current shifter has the fake's serial number, then opens the screen and passes the
 * fake and the screen's panel to the test body. In a finally block it unplugs the fake and waits
 * for the button to go inactive, so the next run starts with no shifter. Shown reads the mode from
 * the radio buttons' order, and SelectMode clicks one radio and waits until the device reports
 * that mode. The tests check the gear graphics of each mode and that a newly connected shifter
 * gets its profile's mode.
 */
using System;
using System.Linq;
using Mediators.Shifter;
using QuavaVex.Services;
using QuavaVex.Services.USBHandler;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class ShifterTests
    {
        /// <summary>
        /// The search includes inactive children and matches the exact name; First throws when
        /// nothing matches, which fails the test. Inside Until lambdas it searches again every
        /// frame.
        /// </summary>
        private static GameObject Find(Transform root, string name) => root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

        /// <summary>Starts the program, plugs in a shifter and opens its screen from the left panel.</summary>
        private static void OnShifterScreen(string serialNumber, Action<FakeShifter, Transform> during)
        {
            using (new ProgramRun())
            {
                var button = Object.FindObjectsOfType<LeftPanelButton>(true).Single(b => b.name == "LeftButtonGEARSHIFTER");
                var shifter = new FakeShifter(serialNumber);
                shifter.Plug();
                try
                {
                    // 500 frames is about ten seconds at Until's 20 ms a frame, twice the default,
                    // to allow for a USB connect.
                    Assert.True(Until(() => button.activated && MediatorShifterMaster.CurrentShifter?.SerialNumber == serialNumber, 500), "the shifter did not connect");
                    button.button.onClick.Invoke();
                    // The panel is found by name among all transforms, including inactive ones;
                    // Single fails if there is none or more than one.
                    during(shifter, Object.FindObjectsOfType<Transform>(true).Single(t => t.name == "ContentPanelGEARSHIFTER"));
                }
                finally
                {
                    shifter.Unplug();
                    // The next run finds no shifter of this one left.
                    Until(() => !button.activated, 500);
                }
            }
        }

        /// <summary>The mode the radio buttons show, once they show the profile's.</summary>
        private static ShifterInputModes Shown(Transform screen)
        {
            var radios = screen.GetComponentsInChildren<RadioButtonHandler>(true).ToList();
            Assert.True(Until(() => radios.Any(r => r.RadioButtonState == RadioButtonState.ON)), "the radio shows no mode");
            // The index of the ON radio in hierarchy order is cast to the mode, so the radios must
            // come in the enum's order: for example, the second radio ON gives mode 1.
            return (ShifterInputModes)radios.FindIndex(r => r.RadioButtonState == RadioButtonState.ON);
        }

        /// <summary>Selects another mode with its radio button and waits until the shifter has it.</summary>
        private static void SelectMode(Transform screen, FakeShifter shifter, ShifterInputModes mode)
        {
            // The radio's object name is "Radio" plus the enum name, for example RadioHPattern.
            Find(screen, "Radio" + mode).GetComponent<RadioButtonHandler>().button.onClick.Invoke();
            Assert.True(Until(() => shifter.InputMode == (byte)mode), "the shifter did not get " + mode);
        }

        [Fact]
        public void TheEngagedGearShowsOnTheGraphicOfTheShiftersMode()
        {
            OnShifterScreen("SHGEAR0001", (shifter, screen) =>
            {
                Transform hPattern = Find(screen, "HPattern").transform, sequential = Find(screen, "Sequential").transform;
                // The test starts from whatever mode the profile holds and switches to H-pattern
                // only when needed.
                if (Shown(screen) == ShifterInputModes.Sequential)
                {
                    SelectMode(screen, shifter, ShifterInputModes.HPattern);
                }
                Assert.True(Until(() => hPattern.gameObject.activeSelf && !sequential.gameObject.activeSelf), "the H-pattern graphic is not shown");
                // A device Gear of 2 is expected to light Gear3 and not Gear1.
                shifter.Gear = 2;
                Assert.True(Until(() => Find(hPattern, "Gear3").activeSelf && !Find(hPattern, "Gear1").activeSelf), "third gear is not shown");

                SelectMode(screen, shifter, ShifterInputModes.Sequential);
                Assert.True(Until(() => sequential.gameObject.activeSelf && !hPattern.gameObject.activeSelf), "the sequential graphic is not shown");
                // In sequential mode, a device Gear of 1 is expected to show as a down shift.
                shifter.Gear = 1;
                Assert.True(Until(() => Find(sequential, "Down").activeSelf && !Find(sequential, "Up").activeSelf), "the down shift is not shown");
            });
        }

        [Fact]
        public void TheModeRadioSetsTheShifterAndItsProfileWhichAShifterOfAnotherModeGetsOnConnect()
        {
            OnShifterScreen("SHMODE0001", (shifter, screen) =>
            {
                // One minus the shown mode picks the other of modes 0 and 1.
                var mode = (ShifterInputModes)(1 - (int)Shown(screen));
                SelectMode(screen, shifter, mode);
                Assert.True(Until(() => ShifterProfileManager.GetProfile(MediatorShifterMaster.CurrentShifter.currentProfileGuid).inputMode == mode),
                    "the profile did not get the mode");
                shifter.Unplug();

                // The second shifter starts in the other mode, so it can reach the chosen mode
                // only by being sent it on connect.
                var other = new FakeShifter("SHMODE0002") { InputMode = (byte)(1 - (int)mode) };
                other.Plug();
                try
                {
                    Assert.True(Until(() => other.InputMode == (byte)mode, 500), "the connecting shifter did not get the profile's mode");
                }
                finally
                {
                    // The second shifter is unplugged in a finally block, so a failed wait does
                    // not leave it connected for later runs.
                    other.Unplug();
                }
            });
        }
    }
}
