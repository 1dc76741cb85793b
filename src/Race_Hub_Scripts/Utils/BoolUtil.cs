/*
 * Reports whether at least one flag is true; no arguments gives false.
 */
using System.Linq;

namespace Race_Hub_Scripts.Utils
{
    public static class BoolUtil
    {
        public static bool IsAnyTrue(params bool[] booleans)
        {
            return booleans.Any(b => b);
        }
    }
}
