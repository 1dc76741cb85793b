namespace Handlers.Pedals
{
    /// <summary>
    /// A preset response curve a preset button stands for; each button is given its value in the
    /// scene, none is named in code.
    /// </summary>
    public enum PedalMapPreset
    {
    }
}
