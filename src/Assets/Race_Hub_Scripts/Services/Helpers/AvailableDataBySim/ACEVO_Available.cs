/*
 * Builds fixed availability tables for a second sim source, with the same three method signatures
 * as ACC_Available so both can be read the same way. Every listed entry is On, and no key uses a
 * depending state. The data table has 30 keys, the LED table has seven, and the flag table is
 * empty, so every flag lookup finds nothing.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
	public static class ACEVO_Available
	{
		public static Dictionary<KeyShort, availableNew> GetDataDictionary()
		{
			// Keys absent here, such as Pos, Laps and every lap and sector time, are not entries
			// marked off but have no entry at all, so a lookup of them yields no availableNew
			// value.
			Dictionary<KeyShort, availableNew> ret = new Dictionary<KeyShort, availableNew>
			{
				{ KeyShort.SPD,     availableNew.On },
				{ KeyShort.Gear,    availableNew.On },
				{ KeyShort.RPM,     availableNew.On },
				{ KeyShort.BBias,    availableNew.On },
				{ KeyShort.RPM_Bar, availableNew.On },
				{ KeyShort.Fuel,    availableNew.On },
				{ KeyShort.SysTime, availableNew.On },
				{ KeyShort.Unit_Temp, availableNew.On },
				{ KeyShort.Unit_SPD, availableNew.On },
				{ KeyShort.Unit_Press, availableNew.On },
				{ KeyShort.Session, availableNew.On },
				{ KeyShort.FLTyretemp, availableNew.On },
				{ KeyShort.FRTyretemp, availableNew.On },
				{ KeyShort.RLTyretemp, availableNew.On },
				{ KeyShort.RRTyretemp, availableNew.On },
				{ KeyShort.FLBrakeTemp, availableNew.On },
				{ KeyShort.FRBrakeTemp, availableNew.On },
				{ KeyShort.RLBrakeTemp, availableNew.On },
				{ KeyShort.RRBrakeTemp, availableNew.On },
				{ KeyShort.WaterTemp, availableNew.On },
				{ KeyShort.AirTemp, availableNew.On },
				{ KeyShort.TrackTemp, availableNew.On },
				{ KeyShort.FLTyrePress, availableNew.On },
				{ KeyShort.FRTyrePress, availableNew.On },
				{ KeyShort.RLTyrePress, availableNew.On },
				{ KeyShort.RRTyrePress, availableNew.On },
				{ KeyShort.Throttle_Bar, availableNew.On },
				{ KeyShort.Brake_Bar, availableNew.On },
				{ KeyShort.Clutch_Bar, availableNew.On },
				{ KeyShort.Steering_D_Bar, availableNew.On },
			};
			return ret;
		}

		public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
		{
			Dictionary<LED_EventNew, availableNew> retDict = new Dictionary<LED_EventNew, availableNew>
			{
					{LED_EventNew.PitLimiter, availableNew.On},
					{LED_EventNew.LockUp_FL, availableNew.On},
					{LED_EventNew.LockUp_FR, availableNew.On},
					{LED_EventNew.LockUp_RL, availableNew.On},
					{LED_EventNew.LockUp_RR, availableNew.On},
					{LED_EventNew.ABS_Active, availableNew.On},
					{LED_EventNew.TC_Active, availableNew.On}
			};
			return retDict;
		}
		public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
		{
			// An empty dictionary is returned rather than null, so callers can enumerate it or
			// call TryGetValue without a null check; TryGetValue returns false for every flag.
			return new Dictionary<FIA_Flags, availableNew>();
		}
	}
}
