/*
 * Tests single UI widgets and helpers, mostly outside a running program: the dialog's
 * don't-show-again checkbox, the value normalization helpers, single and multi sliders, and radio
 * and toggle groups. Build and the Add helper from the scene wiring create components on a fresh
 * GameObject that is inactive while wired and then activated. Each test asserts both the widget's
 * own state and what its registered actions or settings received.
 */
using System.Collections.Generic;
using System.Linq;
using MenuHandling.DialogBoxes;
using UnityEngine;
using UnityEngine.Localization;
using Xunit;
using static Start.SceneWiring;

namespace Tests
{
    public class WidgetsTests
    {
        /// <summary>Builds the component as a scene would: wired first, awake once activated.</summary>
        private static T Build<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var component = Add<T>(go);
            go.SetActive(true);
            return component;
        }

        [Fact]
        public void DontShowAgainCheckboxWritesTheSettingOnEachPress()
        {
            using (new ProgramRun())
            {
                const RaceHubSettingsBool setting = RaceHubSettingsBool.TestDontShowDialogBool;
                // Starts from false so the first press is seen to write true.
                SettingsManager.SetBoolSetting(setting, false);
                var frame = DialogBoxHandler.SpawnSaveShowAgainConfirmationDialog("Title", "Header", "Text",
                    new LocalizedString("UI", "Don't show again"), setting, "OK", null);
                var checkbox = frame.GetComponentInChildren<ToggleButtonHandler>(true);

                checkbox.button.onClick.Invoke();
                Assert.True(checkbox.GetButtonState());
                Assert.True(SettingsManager.GetBoolSetting(setting));

                // A change made without notification must leave the stored setting alone.
                checkbox.SetButtonState(false, withoutNotify: true);
                Assert.True(SettingsManager.GetBoolSetting(setting));
                checkbox.button.onClick.Invoke();
                // The first press turns the box back on and the second off, so only a write on
                // each press leaves the setting false.
                checkbox.button.onClick.Invoke();
                Assert.False(SettingsManager.GetBoolSetting(setting));
            }
        }

        [Fact]
        public void NormalizationKeepsWholeRawValuesAndClampsOnlyWhenAsked()
        {
            var ranges = new[] { PresetNormalizationRange._0TO100, PresetNormalizationRange._NEG90TO90, PresetNormalizationRange._100TO9500, PresetNormalizationRange.SINT16BIT };
            foreach (var range in ranges)
            {
                int min = (int)NormalizationUtil.GetRawValueWithRangeEnum(0, range);
                int max = (int)NormalizationUtil.GetRawValueWithRangeEnum(1, range);
                // The step keeps each range to about 500 samples: a span under 500 steps by 1, a
                // span of 9400 by 19; every sampled whole value must survive normalizing and
                // converting back.
                for (int raw = min; raw <= max; raw += 1 + (max - min) / 500)
                {
                    float normalized = NormalizationUtil.GetNormalizedValueWithRangeEnum(raw, range);
                    Assert.Equal(raw, (int)NormalizationUtil.GetRawValueWithRangeEnum(normalized, range));
                }
            }

            Assert.Equal(29f, NormalizationUtil.GetRawValue(0.29f, 0, 100, true));
            Assert.Equal(1.5f, NormalizationUtil.GetRawValue(0.5f, 0, 3));
            // (-5 - 0) / (10 - 0) gives -0.5 when not clamped; with the flag it becomes 0, and (30
            // - 10) / (20 - 10) = 2 is clamped to 1.
            Assert.Equal(-0.5f, NormalizationUtil.GetNormalizedValue(-5, 0, 10));
            Assert.Equal(0f, NormalizationUtil.GetNormalizedValue(-5, 0, 10, true));
            Assert.Equal(1f, NormalizationUtil.GetNormalizedValue(30, 10, 20, true));
        }

        [Fact]
        public void SlidersMapBetweenPositionRawValueAndLabel()
        {
            var slider = Build<SliderHandler>();
            var data = new SliderDataHandler<PresetNormalizationRange>
            {
                slider = slider, normalizationRange = PresetNormalizationRange._NEG30TO30,
                useRawValueAsHumanFriendlyValue = true, humanFriendlyStringEnd = " deg"
            };
            data.AddSliderValueChangedDummyAction();

            data.SetSliderValue(-15);
            // In a -30..30 range, -15 sits at (-15 + 30) / 60 = 0.25 of the slider.
            Assert.Equal(0.25f, slider.sliderValue, 4);
            Assert.Equal(-15, (int)NormalizationUtil.GetRawValueWithRangeEnum(data.GetSliderValueNormalized(), data.normalizationRange));
            Assert.Equal("-15 deg", slider.sliderValueText.text);

            // A drag snaps to the pips; on drag end each setting of a multi slider gets its raw value.
            slider = Build<SliderHandler>();
            var received = new List<int>();
            var holder = new SliderDataHandlerMultiHolder<PresetNormalizationRange>
            {
                slider = slider, normalizedToHumanFriendlyMaxVal = 20, humanFriendlyStringEnd = " Nm",
                dataHandlers = new List<SliderDataHandlerMulti<PresetNormalizationRange>>
                {
                    new SliderDataHandlerMulti<PresetNormalizationRange> { rawRangeMaxCustom = 100 },
                    new SliderDataHandlerMulti<PresetNormalizationRange> { usePresetArray = true, presets = new[] { 5, 10, 15, 20, 25 } }
                }
            };
            holder.Init();
            holder.AddRawRangeReturnAction((raw, _) => received.Add(raw));
            slider.pipCount = 5;
            slider.slider.value = 0.7f;
            // Five pips sit at 0, 0.25, 0.5, 0.75 and 1, so 0.7 snaps to 0.75 on release.
            slider.OnSliderValueChangedPointerUp();
            Assert.Equal(0.75f, slider.sliderValue);
            // The first setting scales 0.75 by its custom maximum of 100 to 75; the second picks
            // presets[3] = 20, three of four steps along its array.
            Assert.Equal(new[] { 75, 20 }, received);
            // The label scales 0.75 by the maximum of 20 to 15.0.
            Assert.Equal("15.0 Nm", slider.sliderValueText.text);
        }

        [Fact]
        public void ChoiceGroupsKeepOneChoiceAndOnlyAPressTellsTheActions()
        {
            var radio = new GameObject("Radio");
            radio.SetActive(false);
            var group = Add<RadioButtonGroup>(radio);
            group.radioButtons = Enumerable.Range(0, 3).Select(_ => Build<RadioButtonHandler>()).ToList();
            radio.SetActive(true);
            var told = new List<int>();
            group.AddRadioButtonOnAction(told.Add);

            group.radioButtons[1].button.onClick.Invoke();
            group.radioButtons[1].button.onClick.Invoke();
            group.RadioButtonSelectWithIndex(2, true);
            // The repeated press of the same button and the index selection with true as second
            // argument tell no action, leaving only the first press.
            Assert.Equal(new[] { 1 }, told);
            Assert.Equal(2, group.GetCurrentIndex());
            group.RadioButtonSelectWithIndex(-1);
            // Index -1 leaves no button chosen.
            Assert.Equal(-1, group.GetCurrentIndex());

            var tabs = new GameObject("Tabs");
            tabs.SetActive(false);
            var toggles = Add<ToggleGroupHandler>(tabs);
            toggles.toggleButtonHandlers = Enumerable.Range(0, 2).Select(_ => Build<ToggleButtonDataHandler>()).ToList();
            foreach (var handler in toggles.toggleButtonHandlers)
            {
                // Each toggle is taken out of its Unity toggle group and switched off, so only
                // ToggleGroupHandler keeps one choice.
                handler.toggleButton.group = null;
                handler.toggleButton.SetIsOnWithoutNotify(false);
            }
            tabs.SetActive(true);
            toggles.AddToggleAction(told.Add);

            toggles.toggleButtonHandlers[0].toggleButton.isOn = true;
            toggles.toggleButtonHandlers[1].toggleButton.isOn = true;
            // Reads true while the second toggle is the chosen one.
            Assert.True(toggles.GetToggleStateAsBool());
            Assert.False(toggles.toggleButtonHandlers[0].toggleButton.isOn);
            toggles.toggleButtonHandlers[1].toggleButton.isOn = false;
            // Switching off the chosen toggle is undone, since one choice must stay on.
            Assert.True(toggles.toggleButtonHandlers[1].toggleButton.isOn);
            toggles.SetToggleState(false, true);
            // told still holds the radio press's 1; the two toggle presses add 0 and 1, and the
            // undone switch-off and SetToggleState add nothing.
            Assert.Equal(new[] { 1, 0, 1 }, told);
            Assert.False(toggles.GetToggleStateAsBool());
            Assert.True(toggles.toggleButtonHandlers[0].toggleButton.isOn);
        }
    }
}
