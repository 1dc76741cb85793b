/// <summary>
/// Keys of the string settings; none are defined yet.
/// </summary>
public enum RaceHubSettingsString
{
}
