/*
 * Holds a number with how it is shown: ToString writes it with a fixed count of decimals in the
 * invariant culture, and adds "+" to positive values when showSign is set.
 */
using System.Globalization;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A number with the sign and decimals it is shown with.
    /// </summary>
    public struct CustomDouble
    {
        public double val;
        public bool showSign;
        public int dec;

        public CustomDouble(double val, bool showSign = false, int fixedNumOfDecimal = 1)
        {
            this.val = val;
            this.showSign = showSign;
            dec = fixedNumOfDecimal;
        }

        public override string ToString()
        {
            // For example, val 3.14159 with dec 2 gives "3.14".
            string text = val.ToString("F" + dec, CultureInfo.InvariantCulture);
            // Zero gets no sign, and negative values already carry "-".
            return showSign && val > 0 ? "+" + text : text;
        }
    }
}
