[System.Serializable]
public abstract class ColorResource
{
    /// <summary>
    /// Apply color from style. Must be called when any field changes.
    /// </summary>
    /// <returns> Success or not.</returns>
    public abstract bool ApplyColor();
}
