using System.Diagnostics;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Paces a game reader's loop to one pass per tick.
    /// </summary>
    public class SimTickUtil
    {
        private const double TickMs = 1;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private double nextTick;

        /// <summary>
        /// Sleeps until the next tick; a pass that took longer than a tick starts the next one at
        /// once rather than catching up.
        /// </summary>
        public void NewTickSleep()
        {
            double wait = nextTick - stopwatch.Elapsed.TotalMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep((int)System.Math.Ceiling(wait));
            }
            nextTick = System.Math.Max(nextTick, stopwatch.Elapsed.TotalMilliseconds) + TickMs;
        }
    }
}
