/*
 * Drives the running program's colour styling inside ProgramRun scopes and checks the results
 * against ColorStyleUtil's own style lookups, so the expected colours follow whichever theme is
 * current rather than fixed values. One test switches themes and follows the new colours into a
 * slider, a text and the left panel's settings button. Another checks how ColorButton derives its
 * state colours from a style and an offset. The last checks the LED conversion helpers' gamma,
 * alpha and hue handling. Close is the tolerance check behind most of the colour assertions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Start.SceneWiring;

namespace Tests
{
    public class ThemesTests
    {
        /// <summary>
        /// Sums the absolute differences over all four channels, so the four channels share one
        /// 0.01 budget. Against (1, 0, 0, 1), a result of (0.995, 0, 0, 1) differs by 0.005 and
        /// passes. A drift of 0.003 in every channel sums to 0.012 and fails.
        /// </summary>
        private static void Close(Color expected, Color actual)
        {
            Color d = expected - actual;
            Assert.True(Mathf.Abs(d.r) + Mathf.Abs(d.g) + Mathf.Abs(d.b) + Mathf.Abs(d.a) < 0.01f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void SwitchingThemesRecoloursTheColorComponentsAndTheLeftPanelButtons()
        {
            using (new ProgramRun())
            {
                // The slider setter is given no style here, yet the check below shows it paints
                // the slider's normal colour with PRIMARY.
                var slider = new GameObject("Slider", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
                slider.gameObject.AddComponent<UIColorObjectSetGenericSliderSingle>();
                var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                // The text object is switched off while its setter is added and given TEXTNORMAL,
                // so the style is already chosen when switching the object on lets the setter
                // apply it.
                text.gameObject.SetActive(false);
                text.gameObject.AddComponent<UIColorObjectSetGenericTextMeshSingle>().colorToSet = ColorStyleNames.TEXTNORMAL;
                text.gameObject.SetActive(true);
                // One engine step lets the new components run before their colours are read.
                Engine.Step(1);
                ColorStyleUtil util = ColorStyleUtil.Instance;
                Close(util.GetColorFromStyle(ColorStyleNames.PRIMARY), slider.colors.normalColor);
                Close(util.GetColorFromStyle(ColorStyleNames.TEXTNORMAL), text.color);

                // Comparing PRIMARY before and after the switch proves the new theme really
                // differs; without it, the recolour checks below could pass with nothing
                // repainted.
                Color before = util.GetColorFromStyle(ColorStyleNames.PRIMARY);
                ColorStyleUtil.SetTheme(ColorStyleThemeType.Tellaza);
                Color primary = util.GetColorFromStyle(ColorStyleNames.PRIMARY);
                Assert.NotEqual(before, primary);
                // The left panel's settings button is found by object name. Its background must
                // take the new PRIMARY and its label the new TEXTNORMAL.
                var settingsButton = GameObject.Find("LeftButtonSETTINGS");
                Close(primary, settingsButton.GetComponent<Image>().color);
                Close(util.GetColorFromStyle(ColorStyleNames.TEXTNORMAL), settingsButton.GetComponentInChildren<TextMeshProUGUI>().color);
                // No engine step separates SetTheme from these reads, so the slider's normal and
                // highlighted colours are already repainted when SetTheme returns.
                Close(primary, slider.colors.normalColor);
                Close(primary, slider.colors.highlightedColor);

                // The text setter applies its colour when it is shown again, as a panel switch does.
                text.gameObject.SetActive(false);
                text.gameObject.SetActive(true);
                Close(util.GetColorFromStyle(ColorStyleNames.TEXTNORMAL), text.color);
            }
        }

        [Fact]
        public void ButtonOffsetsMultiplyTheStyleAndAMissingOffsetHidesTheState()
        {
            using (new ProgramRun())
            {
                // The theme is set explicitly so the styles read below come from a known theme.
                ColorStyleUtil.SetTheme(ColorStyleThemeType.Calvelin);
                ColorStyleUtil util = ColorStyleUtil.Instance;
                var button = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
                button.targetGraphic = button.GetComponent<Image>();
                // Starting the graphic at red lets the white check below show that ApplyColor
                // reset it.
                button.targetGraphic.color = Color.red;
                var colorButton = new ColorButton { button = button, colorHighlighted = ColorStyleNames.ACCENT, colorHighlightedOffset = ColorStyleOffsets.BUTTONHOVEROFFSET };

                Assert.True(colorButton.ApplyColor());
                Color accent = util.GetColorFromStyle(ColorStyleNames.ACCENT);
                // The hover offset scales red, green and blue by 0.8 and keeps alpha. For example,
                // an accent of (0.5, 0.25, 1, 1) gives (0.4, 0.2, 0.8, 1).
                Close(new Color(accent.r * 0.8f, accent.g * 0.8f, accent.b * 0.8f, accent.a), button.colors.highlightedColor);
                // The pressed colour was never set on this ColorButton, yet it comes out as
                // PRIMARY.
                Close(util.GetColorFromStyle(ColorStyleNames.PRIMARY), button.colors.pressedColor);
                // A white target graphic leaves the colour block's tints unaltered when Unity
                // applies them.
                Close(Color.white, button.targetGraphic.color);

                // With every offset removed, the highlighted colour becomes Color.clear (all four
                // channels 0), which hides the hover state. ApplyColor's result is not checked for
                // this case.
                util.colorStyleOffsets = new ColorStyleOffset[0];
                colorButton.ApplyColor();
                Close(Color.clear, button.colors.highlightedColor);
            }
        }

        [Fact]
        public void LedColoursAreGammaCorrectedAndHueCompensatedPerBand()
        {
            using (new ProgramRun())
            {
                // The input alpha of 0.3 comes back as 1, and each colour channel is squared: 0.5
                // becomes 0.25, 0.25 becomes 0.0625, and 1 stays 1.
                Color led = ColorUnityColorToLEDConversionUtil.GetLEDColorWithoutIntensity(new Color(1f, 0.5f, 0.25f, 0.3f));
                Close(new Color(1f, 0.25f, 0.0625f, 1f), led);
                // Undoing the LED colour takes the square roots again, giving back (1, 0.5, 0.25)
                // with alpha 1.
                Close(new Color(1f, 0.5f, 0.25f, 1f), ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(led));
                // Black maps to Color.clear, so here alpha drops to 0 instead of being forced to
                // 1.
                Close(Color.clear, ColorUnityColorToLEDConversionUtil.GetUncompensatedLedColorWithFullValue(Color.black));

                var util = ColorUnityColorToLEDConversionUtil.Instance;
                // Both compensation tweens are replaced with default-configured exponential-split
                // and sigmoid tweens, so the hue results below come from these settings.
                Set(util, "greenToRedCompensationTween2", new Tween { tweenType = TweenType.EXPONENTIALSPLIT, tweenExponentialSplit = new TweenExponentialSplit() });
                Set(util, "blueToRedCompensationTween2", new Tween { tweenType = TweenType.SIGMOID, tweenSigmoid = new TweenSigmoid() });
                // A pure hue of 1/12 comes out at 1/24, half as far from red. A hue of 0.5 is
                // unchanged. A hue of 0.75 is pulled down to just above 2/3. Each value is checked
                // to three decimals.
                Assert.Equal(1f / 24, Hue(Color.HSVToRGB(1f / 12, 1f, 1f)), 3);
                Assert.Equal(0.5f, Hue(Color.HSVToRGB(0.5f, 1f, 1f)), 3);
                Assert.Equal(2f / 3 + 0.0701f / 3, Hue(Color.HSVToRGB(0.75f, 1f, 1f)), 3);
            }
        }

        /// <summary>
        /// Runs a colour through the full GetLEDColor conversion and keeps only its hue, dropping
        /// saturation and value.
        /// </summary>
        private static float Hue(Color color)
        {
            Color.RGBToHSV(ColorUnityColorToLEDConversionUtil.GetLEDColor(color), out float hue, out _, out _);
            return hue;
        }
    }
}
