// Stand-in for the engine's Color (UnityEngine), written from the calls the project makes.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1F;
        }

        public static Color red => new Color(1F, 0F, 0F, 1F);
        public static Color green => new Color(0F, 1F, 0F, 1F);
        public static Color blue => new Color(0F, 0F, 1F, 1F);
        public static Color white => new Color(1F, 1F, 1F, 1F);
        public static Color black => new Color(0F, 0F, 0F, 1F);
        public static Color yellow => new Color(1F, 235F / 255F, 4F / 255F, 1F);
        public static Color cyan => new Color(0F, 1F, 1F, 1F);
        public static Color magenta => new Color(1F, 0F, 1F, 1F);
        public static Color gray => new Color(.5F, .5F, .5F, 1F);
        public static Color grey => new Color(.5F, .5F, .5F, 1F);
        public static Color clear => new Color(0F, 0F, 0F, 0F);

        // Hue, saturation and value all in 0..1; grey gives hue 0 and black gives all 0.
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
            {
                RGBToHSVHelper(4F, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            }
            else if (rgbColor.g > rgbColor.r)
            {
                RGBToHSVHelper(2F, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            }
            else
            {
                RGBToHSVHelper(0F, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
            }
        }

        private static void RGBToHSVHelper(float offset, float dominant, float colorOne, float colorTwo, out float H, out float S, out float V)
        {
            V = dominant;
            if (V != 0F)
            {
                float small = colorOne > colorTwo ? colorTwo : colorOne;
                float diff = V - small;
                if (diff != 0F)
                {
                    S = diff / V;
                    H = offset + (colorOne - colorTwo) / diff;
                }
                else
                {
                    S = 0F;
                    H = offset + (colorOne - colorTwo);
                }
                H /= 6F;
                if (H < 0F)
                {
                    H += 1F;
                }
            }
            else
            {
                S = 0F;
                H = 0F;
            }
        }

        // Alpha is 1; results are not clamped (the engine's HDR default).
        public static Color HSVToRGB(float H, float S, float V)
        {
            Color result = white;
            if (S == 0F)
            {
                result.r = V;
                result.g = V;
                result.b = V;
                return result;
            }
            result.r = 0F;
            result.g = 0F;
            result.b = 0F;
            if (V == 0F)
            {
                return result;
            }
            float hToFloor = H * 6F;
            int sector = (int)Math.Floor(hToFloor);
            float t = hToFloor - sector;
            float var1 = V * (1F - S);
            float var2 = V * (1F - S * t);
            float var3 = V * (1F - S * (1F - t));
            switch (sector)
            {
                case 0:
                case 6:
                    result.r = V;
                    result.g = var3;
                    result.b = var1;
                    break;
                case 1:
                    result.r = var2;
                    result.g = V;
                    result.b = var1;
                    break;
                case 2:
                    result.r = var1;
                    result.g = V;
                    result.b = var3;
                    break;
                case 3:
                    result.r = var1;
                    result.g = var2;
                    result.b = V;
                    break;
                case 4:
                    result.r = var3;
                    result.g = var1;
                    result.b = V;
                    break;
                case 5:
                case -1:
                    result.r = V;
                    result.g = var1;
                    result.b = var2;
                    break;
            }
            return result;
        }

        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator *(float b, Color a) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);

        // Approximate, as Vector4.
        public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r.ToString("F3", CultureInfo.InvariantCulture), g.ToString("F3", CultureInfo.InvariantCulture), b.ToString("F3", CultureInfo.InvariantCulture), a.ToString("F3", CultureInfo.InvariantCulture));
        }
    }
}
