/*
 * Builds the capability tables for one sim source. Each static method returns a newly allocated
 * dictionary that maps a telemetry key, LED event or flag to an availableNew value. The three
 * methods share no state and need no call order, and a caller may change its copy without touching
 * later results. A key left out has no entry at all rather than an explicit value. Readers must
 * therefore test with TryGetValue or ContainsKey, because the indexer throws KeyNotFoundException
 * on a missing key.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class ACR_Available 
    {
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Every entry here is availableNew.On. The index-initializer syntax calls the indexer
            // setter, so a key repeated by mistake silently keeps its last value instead of
            // throwing as Add would.
            return new Dictionary<KeyShort, availableNew>
            {
                    [KeyShort.SPD] = availableNew.On,
                    [KeyShort.Gear] = availableNew.On,
                    [KeyShort.RPM] = availableNew.On,
                    [KeyShort.BBias] = availableNew.On,
                    [KeyShort.RPM_Bar] = availableNew.On,
                    [KeyShort.SysTime] = availableNew.On,
                    [KeyShort.Unit_Temp] = availableNew.On,
                    [KeyShort.Unit_SPD] = availableNew.On,
                    [KeyShort.Unit_Press] = availableNew.On,
                    [KeyShort.Session] = availableNew.On,

                    [KeyShort.FLTyretemp] = availableNew.On,
                    [KeyShort.FRTyretemp] = availableNew.On,
                    [KeyShort.RLTyretemp] = availableNew.On,
                    [KeyShort.RRTyretemp] = availableNew.On,
                    [KeyShort.FLBrakeTemp] = availableNew.On,
                    [KeyShort.FRBrakeTemp] = availableNew.On,
                    [KeyShort.RLBrakeTemp] = availableNew.On,
                    [KeyShort.RRBrakeTemp] = availableNew.On,
                    [KeyShort.WaterTemp] = availableNew.On,
                    [KeyShort.AirTemp] = availableNew.On,
                    [KeyShort.TrackTemp] = availableNew.On,
                    [KeyShort.FLTyrePress] = availableNew.On,
                    [KeyShort.FRTyrePress] = availableNew.On,
                    [KeyShort.RLTyrePress] = availableNew.On,
                    [KeyShort.RRTyrePress] = availableNew.On,

                    [KeyShort.Throttle_Bar] = availableNew.On,
                    [KeyShort.Brake_Bar] = availableNew.On,
                    [KeyShort.Clutch_Bar] = availableNew.On,
                    [KeyShort.Steering_D_Bar] = availableNew.On,
            };
        }

        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,

                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.TC_Active] = availableNew.On,

            };
        }

        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Returns an empty dictionary with Count 0, so every FIA_Flags lookup against it finds
            // no entry and TryGetValue returns false.
            return new Dictionary<FIA_Flags, availableNew>
            {
            
            };
        }

    }
}
