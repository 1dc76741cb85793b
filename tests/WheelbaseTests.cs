using System;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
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

        private static DropDownMenuItem[] Presets() =>
            Find<DropDownMenuHandler>("WheelbasePresets").GetComponentsInChildren<DropDownMenuItem>(true).OrderBy(i => i.buttonIndex).ToArray();

        /// <summary>Enters the text in the open text dialog and presses its OK button.</summary>
        private static void Answer(string text)
        {
            Engine.Step(2);
            Transform dialogs = UnityEngine.Object.FindObjectOfType<MenuHandling.DialogBoxes.DialogBoxHandler>().dialogBoxConfirmationSpawnLocation;
            var dialog = dialogs.GetComponentsInChildren<UIBuilderFrame>(true).Last(f => f.transform.parent == dialogs && f.GetComponentInChildren<TMP_InputField>(true) != null);
            dialog.GetComponentInChildren<TMP_InputField>(true).text = text;
            dialog.GetComponentsInChildren<Button>(true).Single(b => b.GetComponent<ButtonSerializedValues>().buttonText.text == "OK").onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>Shows the screen's sub-panel with its menu button.</summary>
        private static void Show(PanelTypes panel)
        {
            Find<Button>("ButtonPanel" + panel).onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>Drags the slider to the value and lets it go.</summary>
        private static void Drag(string slider, float value)
        {
            var handler = Find<SliderHandler>(slider);
            handler.SetSliderValue(value);
            handler.OnSliderValueChangedPointerUp();
        }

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
    
        [Fact]
        public void PresetsAreListedSelectedRenamedCopiedDeletedAndMadeDefaultOnTheBase()
        {
            Run((fake, wheelbase) =>
            {
                Assert.Equal(new[] { "Comfort", "Race", "My preset" }, Presets().Select(i => i.menuItemTextString));
                Assert.Equal(new[] { false, false, true }, Presets().Select(i => i.canEdit));

                Find<DropDownMenuHandler>("WheelbasePresets").MenuItemRename(2, "Wet");
                Assert.True(Until(() => fake.Profiles[2].Name == "Wet"));
                Find<Button>("ButtonSaveAs").onClick.Invoke();
                Answer("Dry");
                Assert.True(Until(() => fake.ProfileCount == 4 && fake.Profiles[3].Name == "Dry" && fake.ActiveProfile == 3 && Presets().Length == 4));

                Find<DropDownMenuHandler>("WheelbasePresets").SelectDropDownMenuItem(1);
                Assert.True(Until(() => fake.ActiveProfile == 1 && wheelbase.CurrentProfile == 1));
                Show(PanelTypes.WheelbaseTorque);
                Find<RadioButtonHandler>("DefaultPresetRadio").button.onClick.Invoke();
                Assert.True(Until(() => fake.DefaultProfile == 1));

                Presets()[3].MenuItemTrash();
                Assert.True(Until(() => fake.ProfileCount == 3 && fake.ActiveProfile == 1));
            });
        }

        [Fact]
        public void TheMaxAngleSliderSendsTheProfileWhichSaveStoresAndResetReloads()
        {
            Run((fake, wheelbase) =>
            {
                Drag("Slideraddr_max_angle", 0.5f);
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 810 && Mediator.buttonSaveChangesNew.interactable && Mediator.infoWarningPresetUnsaved.activeSelf));

                Find<Button>("ButtonSaveNew").onClick.Invoke();
                Assert.True(Until(() => (fake.StatusBits & FakeWheelbase.UnsavedBit) == 0 && !Mediator.buttonSaveChangesNew.interactable));

                Drag("Slideraddr_max_angle", 0.25f);
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 495 && Mediator.buttonReset.interactable));
                Find<Button>("ButtonReset").onClick.Invoke();
                Assert.True(Until(() => fake.Profiles[2].MaxAngle == 810 && wheelbase.Profiles[2].Settings[WheelbaseProfileSettings.addr_max_angle] == 810
                                        && Find<SliderHandler>("Slideraddr_max_angle").sliderValue == 0.5f, 500));
            });
        }
    }
}
