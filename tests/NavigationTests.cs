/*
 * Checks that panel buttons switch which content panel is active and tell panel-changed listeners,
 * and that a device button's activated flag follows a fake device being plugged and unplugged.
 * Each test runs inside a ProgramRun scope that is disposed when the test ends.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services.USBHandler;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.ProgramRun;

namespace Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// Passing true includes inactive objects, so hidden panels can still be found; Single
        /// throws if no object or more than one has the name.
        /// </summary>
        private static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).Single(t => t.name == name).gameObject;

        [Fact]
        public void PanelButtonSwitchesTheContentPanelAndListenersSeeIt()
        {
            using (new ProgramRun())
            {
                var seen = new List<PanelTypes>();
                // This listener always throws, yet the final assertion expects the next listener
                // to have run for both clicks.
                SceneHandlerHelper.AddPanelChangedAction(_ => throw new System.InvalidOperationException());
                // Records currentPanel rather than the argument, so the assertion also shows the
                // current panel is already set when listeners run.
                SceneHandlerHelper.AddPanelChangedAction(panel => seen.Add(SceneHandlerHelper.currentPanel));

                Named("ButtonSettingsInfo").GetComponent<Button>().onClick.Invoke();
                Assert.True(Named("PanelSettingsInfo").activeInHierarchy);
                // activeSelf means the other settings panel is itself deactivated, not merely
                // hidden by a parent.
                Assert.False(Named("PanelSettingsGeneral").activeSelf);

                Named("ButtonDevPlaygroundButtons").GetComponent<Button>().onClick.Invoke();
                Assert.True(Named("PanelDevPlaygroundButtons").activeInHierarchy);
                // Switching to the playground deactivates the whole settings content panel, not
                // just its sub-panel.
                Assert.False(Named("ContentPanelSETTINGS").activeSelf);
                Assert.Equal(new[] { PanelTypes.SettingsInfo, PanelTypes.DevPlaygroundButtons }, seen.ToArray());
            }
        }

        [Fact]
        public void ADeviceButtonIsEnabledWhileADeviceOfItsTypeIsConnected()
        {
            using (new ProgramRun())
            {
                var button = Named("LeftButtonDEVICEPEDAL").GetComponent<LeftPanelButton>();
                Assert.False(button.activated);
                Assert.True(Named("LeftButtonSETTINGS").GetComponent<LeftPanelButton>().activated);

                var pedals = new FakePedals("NAVTEST001");
                pedals.Plug();
                try
                {
                    // The connection is seen later, not at once, so Until polls instead of
                    // checking a single time.
                    Assert.True(Until(() => button.activated, 500), "the pedals did not connect");
                    Assert.False(Named("LeftButtonHANDBRAKE").GetComponent<LeftPanelButton>().activated);
                }
                finally
                {
                    // Unplugs in finally so a failed assertion does not leave the pedals
                    // connected.
                    pedals.Unplug();
                }
                Assert.True(Until(() => !button.activated, 500), "the pedals did not disconnect");
            }
        }
    }
}
