using System;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class WheelbaseTests
    {
        private static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>(true).Single(c => c.name == name);

        private static WheelbaseDataMediator Mediator => WheelbaseDataMediator.Instance;

        /// <summary>
        /// Starts the program, plugs in a fake wheelbase and waits until the wheelbase screen's
        /// mediator has taken it; with open, the left panel's wheelbase button opens the screen.
        /// </summary>
        private static void Run(Action<FakeWheelbase, SimSportsWheelbase> during, bool open = true)
        {
            using (new ProgramRun())
            {
                var fake = new FakeWheelbase("WBTEST0001");
                fake.Plug();
                try
                {
                    Assert.True(Until(() => WheelbaseDataMediator.GetCurrentSimSportsWheelbase()?.Initialized == true, 500), "the wheelbase did not connect");
                    var wheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();
                    if (open)
                    {
                        Find<LeftPanelButton>("LeftButton" + ContentPanelType.DEVICEWHEELBASE).button.onClick.Invoke();
                        Engine.Step(5);
                    }
                    during(fake, wheelbase);
                }
                finally
                {
                    fake.Unplug();
                }
                Assert.True(Until(() => GlobalDeviceManager.ConnectedSimSportsDevices.IsEmpty, 500), "the wheelbase did not disconnect");
            }
        }

        [Fact]
        public void ABaseConnectsAndItsScreenShowsItsNameFirmwareStatusAndFaults()
        {
            Run((fake, wheelbase) =>
            {
                Assert.Equal("WBTEST0001", wheelbase.SerialNumber);
                Assert.Equal(wheelbase.GetDeviceUiName(), Mediator.PanelMenuTitleText.text);
                Assert.Equal("Version 1.4.2", Mediator.textFirmwareVersion.text);
                Assert.True(Until(() => Mediator.leftPanelStatusText.text == "Low torque"));

                fake.StatusBits |= FakeWheelbase.StandbyBit;
                Assert.True(Until(() => Mediator.leftPanelStatusText.text == "Standby"), Mediator.leftPanelStatusText.text);
                fake.MotorFaults = 1;
                Assert.True(Until(() => Mediator.warningUIHandler.GetComponentInChildren<TMP_Text>(true).text.Contains("FLT_FOLLOWERROR")));
            });
        }
    }
}
