/// <summary>
/// States a display layout mediator can be in, from idle and ready through game, override and
/// editor.
/// </summary>
public enum DisplayLayoutMediatorState
{
    IDLE,
    READY,
    GAME,
    OVERRIDE,
    EDITOR
}
