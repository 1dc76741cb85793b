/*
 * Rounds a value to the nearest multiple of a factor, with halfway values rounded up.
 */
namespace Race_Hub_Scripts.Utils
{
    public static class RoundingUtil
    {
        public static float RoundWithFactor(float val, float factor)
        {
            float result;
            // With factor 5: 7 leaves remainder 2, which is below 2.5, giving 5; 8 leaves
            // remainder 3, giving 8 + 2 = 10.
            float remainder = val % factor;
            if (remainder < factor / 2f)
            {
                result = val - remainder;
            }
            else
            {
                result = val + (factor - remainder);
            }
            return result;
        }
    }
}
