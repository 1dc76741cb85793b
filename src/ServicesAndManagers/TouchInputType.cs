namespace ServicesAndManagers
{
    /// <summary>What a touch on the display amounts to, as the touch input service maps it.</summary>
    public enum TouchInputType
    {
        ButtonDown,
        ButtonUp,
        Drag,
        DragStop,
        DragLessThanDeadzone
    }
}
