/*
 * Constructing a blueprint blocks the calling thread, looping with no work or pause until
 * SimConnect.SimRunning returns false for ProcessNames.
 */
using Assets.Race_Hub_Scripts.Services.Helpers;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class blueprint
    {
        private Sim_ID simID;
        public blueprint(List<string> ProcessNames)
        {
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
            }
        }
    }
}
