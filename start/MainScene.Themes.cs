using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The colour service's display palette, offsets and the three themes (plain colours, one
        /// hue per theme), and the LED colour conversion.
        /// </summary>
        private static void BuildThemes(GameObject services, GameObject canvas)
        {
            var colors = services.GetComponent<ColorStyleUtil>();
            colors.colorStylesDisplay = DisplayPalette();
            // Each offset puts one value in r, g and b and keeps alpha at 1. NONE carries 1, and
            // the click offsets sit below the hover offsets.
            colors.colorStyleOffsets = new[]
            {
                Offset(ColorStyleOffsets.NONE, 1f),
                Offset(ColorStyleOffsets.BUTTONHOVEROFFSET, 0.8f),
                Offset(ColorStyleOffsets.BUTTONCLICKOFFSET, 0.6f),
                Offset(ColorStyleOffsets.BUTTONHOVEROFFSETLINEAR, 0.9f),
                Offset(ColorStyleOffsets.BUTTONCLICKOFFSETLINEAR, 0.7f)
            };
            // The field is given by name, so the string has to match the field in ColorStyleUtil.
            Set(colors, "themes", new[]
            {
                Theme(ColorStyleThemeType.Calvelin, CalvelinHue),
                Theme(ColorStyleThemeType.Tellaza, 0.58f),
                Theme(ColorStyleThemeType.DorbeNix, 0.33f)
            });

            Add<ColorUnityColorToLEDConversionUtil>(services);
        }

        /// <summary>
        /// Shared by BuildThemes and Palette, so the start palette is the same as the Calvelin
        /// theme.
        /// </summary>
        private const float CalvelinHue = 0.08f;

        private static ColorStyleOffset Offset(ColorStyleOffsets offset, float rgb)
        {
            return new ColorStyleOffset { colorStyleOffset = offset, r = rgb, g = rgb, b = rgb, a = 1f };
        }

        /// <summary>Every style in the theme's hue, each style a step darker than the one before.</summary>
        private static ColorStyleTheme Theme(ColorStyleThemeType type, float hue)
        {
            // Enum.GetValues gives the names sorted by their underlying value, and that order
            // decides which style is darker. A new name shifts the value of every style after it.
            var names = (ColorStyleNames[])Enum.GetValues(typeof(ColorStyleNames));
            return new ColorStyleTheme
            {
                ThemeType = type,
                colorStyles = names.Select((name, i) => new ColorStyle
                {
                    colorStyle = name,
                    color = Color.HSVToRGB(hue, 0.7f, 1f - i * 0.8f / names.Length)
                }).ToArray()
            };
        }

        /// <summary>The display styles in the colours their names give.</summary>
        private static ColorStyleDisplay[] DisplayPalette()
        {
            var colors = new Dictionary<ColorStyleNamesDisplay, Color>
            {
                { ColorStyleNamesDisplay.NORMAL_OFFWHITE, new Color(0.9f, 0.9f, 0.88f) },
                { ColorStyleNamesDisplay.HIGHLIGHT_WHITE, Color.white },
                { ColorStyleNamesDisplay.SUBTLE_GREY, new Color(0.6f, 0.6f, 0.6f) },
                { ColorStyleNamesDisplay.BOXBACKGROUND_DARKGREY, new Color(0.15f, 0.15f, 0.15f) },
                { ColorStyleNamesDisplay.WARNING_YELLOW, new Color(1f, 0.85f, 0f) },
                { ColorStyleNamesDisplay.POSITIVE_GREEN, new Color(0f, 0.8f, 0.2f) },
                { ColorStyleNamesDisplay.NEGATIVE_RED, new Color(0.9f, 0.1f, 0.1f) },
                { ColorStyleNamesDisplay.BESTOFALL_PURPLE, new Color(0.6f, 0.2f, 0.9f) },
                { ColorStyleNamesDisplay.COLORPOP1_LIGHTBLUE, new Color(0.4f, 0.7f, 1f) },
                { ColorStyleNamesDisplay.COLORPOP2_CYAN, Color.cyan },
                { ColorStyleNamesDisplay.COLORPOP3_ORANGE, new Color(1f, 0.5f, 0f) },
                { ColorStyleNamesDisplay.COLORPOP4_BRIGHTGREEN, new Color(0.3f, 1f, 0.3f) },
                { ColorStyleNamesDisplay.PITLIMITER_BLUE, new Color(0f, 0.3f, 1f) },
                { ColorStyleNamesDisplay.SUBTLEDARK_MIDGREY, new Color(0.35f, 0.35f, 0.35f) },
                { ColorStyleNamesDisplay.SUBTLE_WARNING_YELLOW, new Color(0.6f, 0.5f, 0.1f) },
                { ColorStyleNamesDisplay.COLORPOP5_BLUE_MAGENTA, new Color(0.5f, 0.2f, 1f) },
                { ColorStyleNamesDisplay.TRANSPARENT, Color.clear },
                { ColorStyleNamesDisplay.PURE_BLACK, Color.black },
                { ColorStyleNamesDisplay.SUBTLE_LIGHTBLUE, new Color(0.25f, 0.45f, 0.6f) },
                { ColorStyleNamesDisplay.SUBTLE_PURPLE, new Color(0.4f, 0.25f, 0.5f) }
            };
            // A key listed twice throws in the initializer, so each display style appears once.
            return colors.Select(c => new ColorStyleDisplay { colorStyle = c.Key, color = c.Value }).ToArray();
        }
    }
}
