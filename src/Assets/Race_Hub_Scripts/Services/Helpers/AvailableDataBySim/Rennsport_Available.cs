/*
 * Declares, for this sim, which KeyShort data items, LED_EventNew events and FIA_Flags values are
 * marked availableNew.On, as three independent lookup tables. Each method allocates a fresh
 * Dictionary per call, so no state is shared and call order does not matter. The data table
 * carries BBias, fuel, tyre wear, tyre pressure, ABS and TC keys, and it lists sector times for S1
 * only. The LED table holds three events, and the flag table is empty.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
  public static class Rennsport_Available
  {
    /// <summary>
    /// Every entry maps to On. Sector keys stop at S1 (CurS1, LastS1, BestS1, PBS1), so a lookup of
    /// any S2 or S3 key finds nothing here. The blank lines only group the wear, wear bar and tyre
    /// pressure keys, each by its FL, FR, RL and RR variant.
    /// </summary>
    public static Dictionary<KeyShort, availableNew> GetDataDictionary()
    {
      Dictionary<KeyShort, availableNew> _Available = new Dictionary<KeyShort, availableNew>
      { 
        {KeyShort.BBias,    availableNew.On},
        {KeyShort.SPD,      availableNew.On},
        {KeyShort.Gear,     availableNew.On},
        {KeyShort.RPM,      availableNew.On},
        {KeyShort.Sect,     availableNew.On},
        {KeyShort.Laps,     availableNew.On},
        {KeyShort.RPM_Bar,  availableNew.On},
        {KeyShort.Fuel,     availableNew.On},
        {KeyShort.FlConsAVG,  availableNew.On},
        {KeyShort.FlLpsLeft,  availableNew.On},
        {KeyShort.FlLpsDelt,  availableNew.On},
        {KeyShort.DffLast,  availableNew.On},
        {KeyShort.DffBest,  availableNew.On},
        {KeyShort.DffPB,    availableNew.On},
        {KeyShort.DffBest_D_Bar, availableNew.On},
        {KeyShort.DffPB_D_Bar,   availableNew.On},
        {KeyShort.CurLpt,    availableNew.On},
        {KeyShort.LastLpt,   availableNew.On},
        {KeyShort.BestLpt,   availableNew.On},
        {KeyShort.PBlpt,     availableNew.On},
        {KeyShort.CurS1,     availableNew.On},
        {KeyShort.LastS1,    availableNew.On},
        {KeyShort.BestS1,    availableNew.On},
        {KeyShort.PBS1,      availableNew.On},
        {KeyShort.RaceTime,  availableNew.On},
        {KeyShort.Elapsedtime,  availableNew.On},
        {KeyShort.SysTime,   availableNew.On},
        {KeyShort.Unit_Temp, availableNew.On},
        {KeyShort.Unit_SPD,  availableNew.On},
        {KeyShort.Car,       availableNew.On},
        {KeyShort.Track,     availableNew.On},
        {KeyShort.Session,   availableNew.On},
        {KeyShort.LpsOnTrk,  availableNew.On},
        {KeyShort.LpsInGame, availableNew.On},
        {KeyShort.Wear_FL, 		availableNew.On},
        {KeyShort.Wear_FR, 		availableNew.On},
        {KeyShort.Wear_RL, 		availableNew.On},
        {KeyShort.Wear_RR, 		availableNew.On},
		
        {KeyShort.Wear_FL_Bar, 		availableNew.On},
        {KeyShort.Wear_FR_Bar, 		availableNew.On},
        {KeyShort.Wear_RL_Bar, 		availableNew.On},
        {KeyShort.Wear_RR_Bar, 		availableNew.On},

        {KeyShort.FLTyrePress, 		availableNew.On},
        {KeyShort.FRTyrePress, 		availableNew.On},
        {KeyShort.RLTyrePress, 		availableNew.On},
        {KeyShort.RRTyrePress, 		availableNew.On},

        {KeyShort.ABS,		   availableNew.On},
        {KeyShort.TC,		     availableNew.On},
      };

      // A new instance is returned on each call, so a caller that changes an entry or adds one
      // keeps that change to its own copy.
      return _Available;
    }

    /// <summary>
    /// Only PitLimiter, ABS_Active and TC_Active are listed. They are separate entries from the ABS
    /// and TC data keys, so editing one table leaves the other unchanged.
    /// </summary>
    public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
    {
      Dictionary<LED_EventNew, availableNew> _Available = new Dictionary<LED_EventNew, availableNew>
      {
        {LED_EventNew.PitLimiter,     availableNew.On},
        {LED_EventNew.ABS_Active,    availableNew.On},
        {LED_EventNew.TC_Active,    availableNew.On},
      };

      return _Available;

    }
    
    /// <summary>
    /// No FIA_Flags value is listed, so the returned table has a Count of zero.
    /// </summary>
    public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
    {
      Dictionary<FIA_Flags, availableNew> _Available = new Dictionary<FIA_Flags, availableNew>
      {
      };
      return _Available;
    }



  }

}
