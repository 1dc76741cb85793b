/// <summary>
/// Anchor bounds as min and max on each axis, plus the anchor, pivot and layout-group choices used
/// when building UI elements.
/// </summary>
public struct UIBuilderAnchor
{
    public float minX;
    public float minY;
    public float maxX;
    public float maxY;
}
public enum UIBuilderAnchorX
{
    Center,
    Left,
    Right,
    Stretch
}
public enum UIBuilderAnchorY
{
    Center,
    Top,
    Bottom,
    Stretch
}
public enum UIBuilderLayoutGroup
{
    Horizontal,
    Vertical,
    Grid,
    None
}
public enum UIBuilderPivotX
{
    Center,
    Left,
    Right
}
public enum UIBuilderPivotY
{
    Center,
    Top,
    Bottom
}
