using System;

/// <summary>
/// What is kept of a game on this computer: the folder it is installed in, ending in a
/// separator, or empty when unknown.
/// </summary>
[Serializable]
public class GameSaveInfo
{
    public string gamePath = string.Empty;
}
