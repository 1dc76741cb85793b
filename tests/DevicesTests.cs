using System.Linq;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.SimSportsDevices.Manager;
using ServicesAndManagers.ProfileManagers;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class DevicesTests
    {
        private static T Connected<T>() where T : SimSportsDevice => GlobalDeviceManager.ConnectedSimSportsDevices.Values.OfType<T>().FirstOrDefault();

        [Fact]
        public void PedalsHandbrakeAndShifterConnectWithTheirDefaultProfilesAndReportTheirInputs()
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
                    Assert.True(Until(() => Connected<SimSportsPedal>() != null && Connected<SimSportsHandbrake>() != null && Connected<SimSportsShifter>() != null, 500),
                        "the devices did not all connect");

                    var pedal = Connected<SimSportsPedal>();
                    var handbrakeDevice = Connected<SimSportsHandbrake>();
                    var shifterDevice = Connected<SimSportsShifter>();
                    Assert.Equal(PedalProfileManager.GetGuidForDefaultProfile(pedal), pedals.ProfileGuid);
                    Assert.Equal(HandbrakeProfileManager.GetGuidForDefaultProfile(handbrakeDevice), handbrake.ProfileGuid);
                    Assert.Equal(handbrake.ProfileGuid, handbrakeDevice.currentProfileGuid);
                    Assert.Equal(ShifterProfileManager.GetGuidForDefaultProfile(shifterDevice), shifter.ProfileGuid);
                    Assert.Equal(shifter.ProfileGuid, shifterDevice.currentProfileGuid);

                    pedals.Pin(1).Input = 40000;
                    handbrake.Pin(0).Input = 30000;
                    handbrake.Buttons = 1;
                    Assert.True(Until(() => pedal.GetPedalInputHolder(PedalPin.Brake).gamepad == 40000), "the brake axis did not reach the pedals");
                    Assert.True(Until(() => handbrakeDevice.GetHandbrakeInputHolder(PedalPin.Throttle).gamepad == 30000 &&
                                            handbrakeDevice.GetHandbrakeInputHolder(PedalPin.Throttle).button == 1), "the axis and button did not reach the handbrake");
                }
                finally
                {
                    foreach (var fake in fakes)
                        fake.Unplug();
                }
                Assert.True(Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500), "the devices did not disconnect");
            }
        }
    }
}
