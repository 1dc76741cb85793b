/*
 * Checks inside one ProgramRun that fake pedals, handbrake and shifter are picked up by
 * GlobalDeviceManager as the matching SimSportsDevice types. It then checks that they start on
 * their profile managers' default profiles, enable their left-panel buttons, pass their axis
 * values to DeviceInputService, and disappear again once unplugged. Buttons and Connected are
 * evaluated again on each poll, so every Until condition sees the current scene and device table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.SimSportsDevices.Manager;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class DevicesTests
    {
        /// <summary>The left panel's buttons of the pedals, handbrake and shifter.</summary>
        private static IEnumerable<LeftPanelButton> Buttons => new[] { "DEVICEPEDAL", "HANDBRAKE", "GEARSHIFTER" }
            .Select(type => UnityEngine.Object.FindObjectsOfType<LeftPanelButton>(true).Single(button => button.name == "LeftButton" + type));

        /// <summary>
        /// Returns null until a device of type T is in the connected table, which lets the Until
        /// conditions poll for it; with several of one type only the first counts.
        /// </summary>
        private static T Connected<T>() where T : SimSportsDevice => GlobalDeviceManager.ConnectedSimSportsDevices.Values.OfType<T>().FirstOrDefault();

        [Fact]
        public void PedalsHandbrakeAndShifterConnectWithTheirDefaultProfilesEnableTheirButtonsAndReportTheirInputs()
        {
            using (new ProgramRun())
            {
                var pedals = new FakePedals("DEVTEST001");
                var handbrake = new FakeHandbrake("DEVTEST002");
                var shifter = new FakeShifter("DEVTEST003");
                var fakes = new FakeAnalogDevice[] { pedals, handbrake, shifter };
                try
                {
                    foreach (var fake in fakes)
                        fake.Plug();
                    // All three must be connected before any profile check, since Connected
                    // returns null until then.
                    Assert.True(Until(() => Connected<SimSportsPedal>() != null && Connected<SimSportsHandbrake>() != null && Connected<SimSportsShifter>() != null, 500),
                        "the devices did not all connect");

                    var pedal = Connected<SimSportsPedal>();
                    var handbrakeDevice = Connected<SimSportsHandbrake>();
                    var shifterDevice = Connected<SimSportsShifter>();
                    Assert.Equal(PedalProfileManager.GetGuidForDefaultProfile(pedal), pedals.ProfileGuid);
                    Assert.Equal(HandbrakeProfileManager.GetGuidForDefaultProfile(handbrakeDevice), handbrake.ProfileGuid);
                    // The handbrake and shifter are also checked for the GUID they currently hold,
                    // not only for the default that matches what the fake reports.
                    Assert.Equal(handbrake.ProfileGuid, handbrakeDevice.currentProfileGuid);
                    Assert.Equal(ShifterProfileManager.GetGuidForDefaultProfile(shifterDevice), shifter.ProfileGuid);
                    Assert.Equal(shifter.ProfileGuid, shifterDevice.currentProfileGuid);

                    Assert.True(Until(() => Buttons.All(button => button.activated)), "the left panel's buttons were not enabled");

                    // The service reports the raw 16-bit value scaled by 65535, so the brake's
                    // 40000 becomes about 0.6104 and the handbrake's 30000 about 0.4578, each
                    // within 1e-4.
                    pedals.Pin(1).Input = 40000;
                    handbrake.Pin(0).Input = 30000;
                    Assert.True(Until(() => Math.Abs(DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake) - 40000f / 65535) < 1e-4
                                            && Math.Abs(DeviceInputService.GetDeviceInput(DeviceInputType.Handbrake) - 30000f / 65535) < 1e-4),
                        "the brake and handbrake axes did not reach the device input service");
                }
                finally
                {
                    // The plugged-device list behind USBDevice is static, so unplugging in finally
                    // keeps a failed assertion from leaving these fakes listed for later tests.
                    foreach (var fake in fakes)
                        fake.Unplug();
                }
                // Checked after the finally, so an earlier failure propagates instead of this one;
                // the connected table must be empty and every button deactivated.
                Assert.True(Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty && Buttons.All(button => !button.activated), 500), "the devices did not disconnect");
            }
        }
    }
}
