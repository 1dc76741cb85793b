using System;
using Assets.Race_Hub_Scripts.Services.SimData;

/// <summary>
/// One game of the game settings page, set in the inspector: which sim it is, how its telemetry
/// is set up and where its setup guide is; GameSaveInfo holds its install folder.
/// </summary>
[Serializable]
public class GameSettingGame
{
    public Sim_ID simID;
    public string gameName;
    public GameSettingType gameSettingType;
    public bool guideOnPluginInstall;
    public string gameGuidePath;
    /// <summary>
    /// Shows the guide's info marker whatever the game's state.
    /// </summary>
    public bool overrideGuideState;
    public GameSaveInfo GameSaveInfo = new GameSaveInfo();
}
