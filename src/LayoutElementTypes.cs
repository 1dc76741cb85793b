/// <summary>
/// Kinds of layout elements, from display elements to LED and audio effects, and whether element
/// particle data is bool or float.
/// </summary>
public enum DisplayLayoutElementType
{
    DISPLAYELEMENT,
    LEDEFFECTCAR,
    LEDEFFECTFLAG,
    LEDEFFECTIDLE,
    LEDFLAGLIGHTS,
    AUDIOEFFECT
}
public enum LayoutElementParticleDataType
{
    BOOL,
    FLOAT
}
