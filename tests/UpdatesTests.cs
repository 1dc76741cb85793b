using System;
using System.Linq;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Manager;
using UnityEngine;
using UnityEngine.UI;
using WindowsNative;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class UpdatesTests
    {
        private static Transform Named(string name) => Object.FindObjectsOfType<Transform>(true).Single(t => t.name == name);

        /// <summary>
        /// Starts the program, plugs the pedals in and waits until the pedal screen has taken them;
        /// at the end they are unplugged and let go.
        /// </summary>
        private static void WithPedals(FakePedals fake, Action during)
        {
            using (new ProgramRun())
            {
                User32.Window.Foreground = true;
                fake.Plug();
                try
                {
                    Assert.True(Until(() => MediatorPedalsMaster.CurrentPedal?.SerialNumber == fake.SerialNumber, 1000), "the pedals did not connect");
                    during();
                }
                finally
                {
                    fake.Unplug();
                    Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500);
                }
            }
        }

        [Fact]
        public void PedalsTakenByThePedalScreenShowTheirHandlersSpriteUntilUnplugged()
        {
            var fake = new FakePedals("PEDALSPG01");
            WithPedals(fake, () =>
            {
                var graphics = PanelProductGraphicsHandler.Instance;
                Image image = graphics.pedalImageTargets.productImages[0];
                Assert.True(Until(() => image.gameObject.activeSelf), "the pedals' picture did not show");
                // With the clutch connected the pedals show the sprite with the expansion.
                Assert.Same(graphics.pedalProductGraphicsDataHandlers[0].spriteWithExpansion, image.sprite);
                fake.Unplug();
                Assert.True(Until(() => !image.gameObject.activeSelf), "the pedals' picture stayed");
            });
        }
    }
}
