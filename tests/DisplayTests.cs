using System;
using System.Linq;
using MadWizard.WinUSBNet;
using Mediators.Display;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class DisplayTests
    {
        private static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;

        private static void Click(string name) => Named(name).GetComponent<Button>().onClick.Invoke();

        /// <summary>Starts the program, plugs the wheel with display and the display, waits until the display master has the display, runs the test and unplugs both.</summary>
        private static void WithDisplay(string serial, Action<FakeDisplay> test)
        {
            var wheel = new FakeSteeringWheel("WHEEL" + serial, 0xF400);
            var fake = new FakeDisplay("DISPL" + serial);
            using (new ProgramRun())
            {
                wheel.Plug();
                fake.Plug();
                try
                {
                    Assert.True(Until(() => MediatorDisplayMaster.SimSportsDisplay != null && MediatorDisplayLayout.display != null, 600), "the display did not connect");
                    Until(() => false, 10); // a device connecting closes the open screen a frame later
                    test(fake);
                }
                finally
                {
                    fake.Unplug();
                    wheel.Unplug();
                }
                Assert.True(Until(() => MediatorDisplayMaster.SimSportsDisplay == null, 500), "the display was not removed");
            }
        }

        [Fact]
        public void TheDisplayConnectsWithItsWheelTakesTheProfilesBrightnessAndOpensItsScreen()
        {
            bool added = false;
            EventHandler<DeviceChangedEventArgs> onAdded = (s, e) => added |= e.deviceIdentifier.DeviceType == SimDeviceType.Display && e.eventType == DeviceChangedEventType.Added;
            GlobalDeviceManager.MediatorDeviceChangedEvent += onAdded;
            try
            {
                WithDisplay("TEST01", fake =>
                {
                    Assert.True(added, "no Added event");
                    ushort expected = (ushort)NormalizationUtil.GetRawValue(ProfileManagerHandler.Display.GetCurrentProfileSerializablesSingle().displayBrightness, 1, 1000, true);
                    Assert.True(Until(() => fake.Brightness == expected), $"the brightness {fake.Brightness} is not the profile's {expected}");
                    Click("LeftButtonDISPLAY");
                    Engine.Step(5);
                    Assert.True(Named("ContentPanelDISPLAY").activeInHierarchy);
                });
            }
            finally
            {
                GlobalDeviceManager.MediatorDeviceChangedEvent -= onAdded;
            }
        }
    }
}
