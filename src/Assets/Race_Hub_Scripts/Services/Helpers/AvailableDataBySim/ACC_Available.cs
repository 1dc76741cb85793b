/*
 * Builds fixed availability tables for one sim source. Each of three methods returns a new
 * dictionary that maps a data key, an LED event or a flag to an availableNew state. Nothing is
 * stored between calls, so a caller may add, remove or change entries in a returned table without
 * affecting later calls. Most data keys are On; EngineMode is CarDepending, the S2 and S3 keys are
 * TrackDepending, and the two FlTarg keys are SessionDepending. The methods are independent and
 * can be called in any order.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
	/// <summary>
	/// Holds no fields, so the methods share no state and have no call-order rules; repeated calls
	/// build equal but separate dictionaries.
	/// </summary>
	public static class ACC_Available
	{
		/// <summary>
		/// Returns 96 entries keyed by KeyShort. A KeyShort value not listed here is absent rather
		/// than marked off: reading it with the indexer throws KeyNotFoundException, while
		/// TryGetValue returns false. A caller therefore has to choose how unlisted keys are
		/// handled.
		/// </summary>
		public static Dictionary<KeyShort, availableNew> GetDataDictionary()
		{
			// The collection initializer calls Add for each pair, so listing the same key twice
			// would throw ArgumentException on every call instead of overwriting the first entry.
			// Sector 1 and whole-lap entries are On, while the matching S2 and S3 entries,
			// including their Invalid keys, are TrackDepending; for example, CurS1 is On but CurS2
			// and CurS3 are TrackDepending.
			Dictionary<KeyShort, availableNew> allKeyShort = new Dictionary<KeyShort, availableNew>
			{
				{ KeyShort.SPD,		availableNew.On },
				{ KeyShort.Gear,		availableNew.On },
				{ KeyShort.RPM,		availableNew.On },
				{ KeyShort.Pos,		availableNew.On },
				{ KeyShort.Sect,		availableNew.On },
				{ KeyShort.Laps,		availableNew.On },
				{ KeyShort.ABS,		availableNew.On },
				{ KeyShort.BBias,		availableNew.On },
				{ KeyShort.TC,		availableNew.On },
				{ KeyShort.StbltyAss,	availableNew.On },
				{ KeyShort.TC_Cut,		availableNew.On },
				{ KeyShort.RPM_Bar,	availableNew.On },
				{ KeyShort.Fuel,		availableNew.On },
				{ KeyShort.FlConsAVG,	availableNew.On },
				{ KeyShort.FlLpsLeft,	availableNew.On },
				{ KeyShort.FlLpsDelt,	availableNew.On },
				{ KeyShort.Fuel_Bar,	availableNew.On },
				{ KeyShort.FlLpsD_D_Bar,	availableNew.On },
				{ KeyShort.FlAmountDelt,	availableNew.On },
				{ KeyShort.DffLast,	availableNew.On },
				{ KeyShort.DffBest,	availableNew.On },
				{ KeyShort.DffPB,	availableNew.On },
				{ KeyShort.RTDLead,	availableNew.On },
				{ KeyShort.RTDAhead,	availableNew.On },
				{ KeyShort.RTDBehind,	availableNew.On },
				{ KeyShort.RTDPlayer,	availableNew.On },
				{ KeyShort.DffBest_D_Bar,	availableNew.On },
				{ KeyShort.DffPB_D_Bar,	availableNew.On },
				{ KeyShort.DffSB,	availableNew.On },
				{ KeyShort.DffSB_D_Bar,	availableNew.On },
				{ KeyShort.CurLpt,	availableNew.On },
				{ KeyShort.LastLpt,	availableNew.On },
				{ KeyShort.BestLpt,	availableNew.On },
				{ KeyShort.SBlpt,	availableNew.On },
				{ KeyShort.PBlpt,	availableNew.On },
				{ KeyShort.CurS1,		availableNew.On },
				{ KeyShort.LastS1,		availableNew.On },
				{ KeyShort.BestS1,	availableNew.On },
				{ KeyShort.SBS1,	availableNew.On },
				{ KeyShort.PBS1,	availableNew.On },
				{ KeyShort.RaceTime,	availableNew.On },
				{ KeyShort.Elapsedtime,	availableNew.On },
				{ KeyShort.TimeLeft,	availableNew.On },
				{ KeyShort.SysTime,	availableNew.On },
				{ KeyShort.Session,	availableNew.On },
				{ KeyShort.Track,		availableNew.On },
				{ KeyShort.Car,		availableNew.On },
				{ KeyShort.Name,		availableNew.On },
				{ KeyShort.CarClass,		availableNew.On },
				{ KeyShort.LpsOnTrk,		availableNew.On },
				{ KeyShort.LpsInGame,	availableNew.On },
				{ KeyShort.Compound,	availableNew.On },
				{ KeyShort.FLTyretemp,	availableNew.On },
				{ KeyShort.FRTyretemp,	availableNew.On },
				{ KeyShort.RLTyretemp,	availableNew.On },
				{ KeyShort.RRTyretemp,	availableNew.On },
				{ KeyShort.FLBrakeTemp,	availableNew.On },
				{ KeyShort.FRBrakeTemp,	availableNew.On },
				{ KeyShort.RLBrakeTemp,	availableNew.On },
				{ KeyShort.RRBrakeTemp,	availableNew.On },
				{ KeyShort.WaterTemp,	availableNew.On },
				{ KeyShort.AirTemp,	availableNew.On },
				{ KeyShort.TrackTemp,	availableNew.On },
				{ KeyShort.Unit_Temp,	availableNew.On },
				{ KeyShort.Unit_SPD,	availableNew.On },
				{ KeyShort.Unit_Press,	availableNew.On },
				{ KeyShort.FLTyrePress,	availableNew.On },
				{ KeyShort.FRTyrePress,	availableNew.On },
				{ KeyShort.RLTyrePress,	availableNew.On },
				{ KeyShort.RRTyrePress,	availableNew.On },
				{ KeyShort.FuelAdd,	availableNew.On },
				{ KeyShort.Throttle_Bar,	availableNew.On },
				{ KeyShort.Brake_Bar,	availableNew.On },
				{ KeyShort.Clutch_Bar,	availableNew.On },
				{ KeyShort.Steering_D_Bar,	availableNew.On },
				{ KeyShort.InvalidCurrentLap, availableNew.On },
				{ KeyShort.InvalidCurrentS1, availableNew.On },
				{ KeyShort.InvalidLastLap, availableNew.On },
				{ KeyShort.InvalidLastS1, availableNew.On },
				{ KeyShort.EngineMode, availableNew.CarDepending },
				{ KeyShort.CurS2,		availableNew.TrackDepending },
				{ KeyShort.LastS2,		availableNew.TrackDepending },
				{ KeyShort.BestS2,	availableNew.TrackDepending },
				{ KeyShort.SBS2,	availableNew.TrackDepending },
				{ KeyShort.PBS2,	availableNew.TrackDepending },
				{ KeyShort.CurS3,		availableNew.TrackDepending },
				{ KeyShort.LastS3,		availableNew.TrackDepending },
				{ KeyShort.BestS3,	availableNew.TrackDepending },
				{ KeyShort.SBS3,	availableNew.TrackDepending },
				{ KeyShort.PBS3,	availableNew.TrackDepending },
				{ KeyShort.InvalidCurrentS2, availableNew.TrackDepending },
				{ KeyShort.InvalidCurrentS3, availableNew.TrackDepending },
				{ KeyShort.InvalidLastS2, availableNew.TrackDepending },
				{ KeyShort.InvalidLastS3, availableNew.TrackDepending },
				{ KeyShort.FlTargDelt,	availableNew.SessionDepending },
				{ KeyShort.FlTargD_D_Bar,	availableNew.SessionDepending },
			};

			// The dictionary is returned directly and no reference is kept here, so the caller
			// holds the only reference to it.
			return allKeyShort;
		}

		/// <summary>
		/// Builds a 15-entry LED table with every entry On. It covers the seven LED events that
		/// ACEVO_Available also lists, plus ignition, engine, indicator, beam and car-side events.
		/// </summary>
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
				{LED_EventNew.TC_Active, availableNew.On},
				{LED_EventNew.Ignition_Off, availableNew.On},
				{LED_EventNew.Engine_Off, availableNew.On},
				{LED_EventNew.Left_Indicator, availableNew.On},
				{LED_EventNew.Right_Indicator, availableNew.On},
				{LED_EventNew.LowBeam, availableNew.On},
				{LED_EventNew.HighBeam, availableNew.On},
				{LED_EventNew.Car_Left, availableNew.On},
				{LED_EventNew.Car_Right, availableNew.On}
			};
			return retDict;
		}
		/// <summary>
		/// Builds a flag table of seven FIA_Flags values, all On; as with the other tables, a new
		/// instance is created on each call.
		/// </summary>
		public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
		{
			Dictionary<FIA_Flags, availableNew> retDict = new Dictionary<FIA_Flags, availableNew>
			{
				{FIA_Flags.BlueFlag, availableNew.On},
				{FIA_Flags.YellowFlag, availableNew.On},
				{FIA_Flags.RedFlag, availableNew.On},
				{FIA_Flags.BlackFlag, availableNew.On},
				{FIA_Flags.WhiteFlag, availableNew.On},
				{FIA_Flags.ChequeredFlag, availableNew.On},
				{FIA_Flags.GreenFlag, availableNew.On}
			};
			return retDict;
		}
	}
}
