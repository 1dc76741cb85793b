using System.Globalization;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A whole number with whether a plus sign is shown.
    /// </summary>
    public struct CustomInt
    {
        public int val;
        public bool showSign;

        public CustomInt(int val, bool showSign = false)
        {
            this.val = val;
            this.showSign = showSign;
        }

        public override string ToString()
        {
            string text = val.ToString(CultureInfo.InvariantCulture);
            return showSign && val > 0 ? "+" + text : text;
        }
    }
}
