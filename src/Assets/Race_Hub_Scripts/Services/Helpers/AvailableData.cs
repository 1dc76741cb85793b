/*
 * Builds three lookup tables keyed by Sim_ID: one mapping KeyShort values to availableNew, one for
 * LED_EventNew values and one for FIA_Flags values. The tables are filled lazily, on the first
 * call to any of the three getters, from the per-sim `_Available` helper classes. After that every
 * getter hands back the same shared dictionaries. All three getters share one isInitialized flag,
 * so any of them can be called first and the other two will find their table already built.
 */
using Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Static holder with no instance state, so every caller in the program reads the same three
    /// tables.
    /// </summary>
    public static class AvailableData
    {
        /// <summary>
        /// Outer key picks the sim; the inner dictionary gives the availableNew entry for each
        /// KeyShort that sim's helper class lists. Stays null until initializeDictionary runs.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>> dataDict;
        /// <summary>
        /// Same shape as dataDict, but the inner keys are LED_EventNew values taken from each
        /// helper's GetLEDDictionary.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>> LED_Dict;
        /// <summary>
        /// Same shape again, with FIA_Flags as inner keys, filled from each helper's
        /// GetFlagDictionary.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>> Flag_Dict;

        /// <summary>
        /// Set true only as the last statement of initializeDictionary, so a build that throws
        /// partway leaves it false and the next getter call starts the build over.
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// Returns the field itself rather than a copy, since Dictionary is a reference type.
        /// Anything a caller adds or removes is therefore seen by every later caller. Looking up a
        /// Sim_ID not added below with the indexer throws KeyNotFoundException; TryGetValue returns
        /// false instead.
        /// </summary>
        public static Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>> GetDictionary()
        {
            // The null check is on the flag, not on dataDict, because one initialization fills all
            // three tables at once.
            if (!isInitialized)
            {
                initializeDictionary();
            }
            return dataDict;
        }
        /// <summary>
        /// Same lazy pattern as GetDictionary; if GetDictionary already ran, this returns LED_Dict
        /// with no extra work.
        /// </summary>
        public static Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>> GetLEDDictionary()
        {
            if (!isInitialized)
            {
                initializeDictionary();
            }
            return LED_Dict;
        }
        /// <summary>
        /// Same lazy pattern; returns the shared flag table for all sims.
        /// </summary>
        public static Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>> GetFlagDictionary()
        {
            if (!isInitialized)
            {
                initializeDictionary();
            }
            return Flag_Dict;
        }

        /// <summary>
        /// Fills every table in one pass, adding each sim to all three dictionaries on the same
        /// line so the three tables always hold the same set of keys (39 sims).
        /// </summary>
        private static void initializeDictionary()
        {
            // New outer dictionaries are assigned before any Add, so a rerun after a failed build
            // starts from empty. Reusing the old instances would make Dictionary.Add throw
            // ArgumentException on the keys already present.
            dataDict = new Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>>();
            LED_Dict = new Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>>();
            Flag_Dict = new Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>>();

            // Each line pairs one Sim_ID with that sim's helper class. Each inner dictionary is
            // whatever object the helper returns, stored as-is. Adding a new sim means one more
            // line like this with a distinct Sim_ID; repeating a key throws ArgumentException and
            // aborts the whole build.
            dataDict.Add(Sim_ID.AC, AC_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.AC, AC_Available.GetLEDDictionary());    Flag_Dict.Add(Sim_ID.AC, AC_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.ACC, ACC_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.ACC, ACC_Available.GetLEDDictionary());     Flag_Dict.Add(Sim_ID.ACC, ACC_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.ACEVO, ACEVO_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.ACEVO, ACEVO_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.ACEVO, ACEVO_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.ACR, ACR_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.ACR, ACR_Available.GetLEDDictionary());      Flag_Dict.Add(Sim_ID.ACR, ACR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.AMS,  AMS_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.AMS, AMS_Available.GetLEDDictionary());   Flag_Dict.Add(Sim_ID.AMS, AMS_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.AMS_2, AMS_2_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.AMS_2, AMS_2_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.AMS_2, AMS_2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.Dirt4, Dirt4_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.Dirt4, Dirt4_Available.GetLEDDictionary());   Flag_Dict.Add(Sim_ID.Dirt4, Dirt4_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.DirtR, DirtR_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.DirtR, DirtR_Available.GetLEDDictionary());    Flag_Dict.Add(Sim_ID.DirtR, DirtR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.DR2, DR2_Available.GetDataDictionary());    LED_Dict.Add(Sim_ID.DR2, DR2_Available.GetLEDDictionary());     Flag_Dict.Add(Sim_ID.DR2, DR2_Available.GetFlagDictionary());

            // The F1 entries from 2019 to 2025 each have their own helper class, so every year
            // keeps its own tables rather than sharing one.
            dataDict.Add(Sim_ID.F1_2019, F1_2019_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2019, F1_2019_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2019, F1_2019_Available.GetFlagDictionary()); 

            dataDict.Add(Sim_ID.F1_2020, F1_2020_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2020, F1_2020_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2020, F1_2020_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2021, F1_2021_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2021, F1_2021_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2021, F1_2021_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2022, F1_2022_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2022, F1_2022_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2022, F1_2022_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2023, F1_2023_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2023, F1_2023_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2023, F1_2023_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2024, F1_2024_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2024, F1_2024_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2024, F1_2024_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2025, F1_2025_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.F1_2025, F1_2025_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.F1_2025, F1_2025_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.FMS,    FMS_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.FMS, FMS_Available.GetLEDDictionary());      Flag_Dict.Add(Sim_ID.FMS, FMS_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.FMS_7,  FMS_7_Available.GetDataDictionary());   LED_Dict.Add(Sim_ID.FMS_7, FMS_7_Available.GetLEDDictionary());    Flag_Dict.Add(Sim_ID.FMS_7, FMS_7_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.GRID19, GRID19_Available.GetDataDictionary() ); LED_Dict.Add(Sim_ID.GRID19, GRID19_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.GRID19, GRID19_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.Grid2, Grid2_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.Grid2, Grid2_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.Grid2, Grid2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.GridA, GridA_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.GridA, GridA_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.GridA, GridA_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.GridL, GridL_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.GridL, GridL_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.GridL, GridL_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.iRace, iRace_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.iRace, iRace_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.iRace, iRace_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.KartK, KartK_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.KartK, KartK_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.KartK, KartK_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.LMU, LMU_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.LMU, LMU_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.LMU, LMU_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.pCARS, pCARS_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.pCARS, pCARS_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.pCARS, pCARS_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.pCARS_2, pCARS_2_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.pCARS_2, pCARS_2_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.pCARS_2, pCARS_2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.pCARS_3, pCARS_3_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.pCARS_3, pCARS_3_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.pCARS_3, pCARS_3_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.PMR, PMR_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.PMR, PMR_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.PMR, PMR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.rF2, rF2_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.rF2, rF2_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.rF2, rF2_Available.GetFlagDictionary());

            // Three keys map to the rFactor helper: rFactor, rFactor_Demo and rFactor_Steam. This
            // is the only place one helper class serves more than one Sim_ID.
            dataDict.Add(Sim_ID.rFactor, rFactor_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.rFactor, rFactor_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.rFactor, rFactor_Available.GetFlagDictionary());

            // rFactor_Demo takes its tables from rFactor_Available, so lookups for it give the
            // same results as for rFactor. Whether it shares the very same inner dictionary
            // objects depends on what rFactor_Available returns on each call.
            dataDict.Add(Sim_ID.rFactor_Demo, rFactor_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.rFactor_Demo, rFactor_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.rFactor_Demo, rFactor_Available.GetFlagDictionary());

            // rFactor_Steam is served from rFactor_Available in the same way, so any change to
            // that helper's tables affects all three rFactor keys.
            dataDict.Add(Sim_ID.rFactor_Steam, rFactor_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.rFactor_Steam, rFactor_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.rFactor_Steam, rFactor_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.R3E, R3E_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.R3E, R3E_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.R3E, R3E_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.RBR, RBR_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.RBR, RBR_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.RBR, RBR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.Rennsport, Rennsport_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.Rennsport, Rennsport_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.Rennsport, Rennsport_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.WF_2, WF_2_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.WF_2, WF_2_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.WF_2, WF_2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.WRC, WRC_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.WRC, WRC_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.WRC, WRC_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.WRC_G, WRC_G_Available.GetDataDictionary()); LED_Dict.Add(Sim_ID.WRC_G, WRC_G_Available.GetLEDDictionary()); Flag_Dict.Add(Sim_ID.WRC_G, WRC_G_Available.GetFlagDictionary());

            // Setting the flag after every Add means a getter returns the tables only once all
            // sims are present. If any helper call above throws, the flag stays false and the next
            // getter call rebuilds everything from scratch.
            isInitialized = true;
        }
    }
}
