namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The sims the program knows. Names are written to and parsed from ini files, so each value
    /// has one name only. UDP sims lie strictly between StartOfUDPRange and EndOfUDPRange;
    /// recorded UDP sessions of F12019..Iracing replay at 180 frames per second, PMR's at 1000.
    /// </summary>
    public enum Sim_ID
    {
        None,
        Test,
        StartOfUDPRange,
        F12019,
        F1_2019,
        F1_2020,
        F1_2021,
        F1_2022,
        F1_2023,
        F1_2024,
        F1_2025,
        Dirt4,
        DirtR,
        DR2,
        GRID19,
        GridL,
        Grid2,
        GridA,
        KartK,
        WF_2,
        WRC,
        WRC_G,
        Iracing,
        PMR,
        EndOfUDPRange,
        AC,
        ACC,
        ACEVO,
        ACR,
        AMS,
        AMS_2,
        FMS,
        FMS_7,
        iRace,
        LMU,
        pCARS,
        pCARS_2,
        pCARS_3,
        R3E,
        RBR,
        rF2,
        rFactor,
        rFactor_Demo,
        rFactor_Steam,
        Rennsport,
        Max
    }
}
