/// <summary>
/// Applies style colors to a serialized group of image and text colorers in one call, but only once
/// the ColorStyleUtil singleton exists; otherwise it just logs a warning.
/// </summary>
[System.Serializable]
public class ColorObject
{
    public ColorImage[] colorImages; // if this variable has to be private,the Unity needs some serialized public property to hook on
    public ColorText[] colorTexts;

    public void SetColors()
    {
        if (ColorStyleUtil.Instance != null)
        {
            for (int i = 0; i < colorImages.Length; i++)
            {
                // A null entry logs a warning and returns at once, leaving the remaining images
                // and every text uncolored.
                if (colorImages[i] == null)
                {
                    UnityEngine.Debug.LogWarning("ColorObject contains an image that isn't assigned. Did you forget to add an image?");
                    return;
                }
                colorImages[i].ApplyColor();
            }
            for (int i = 0; i < colorTexts.Length; i++)
            {
                if (colorTexts[i] == null)
                {
                    UnityEngine.Debug.LogWarning("ColorObject contains a text that isn't assigned. Did you forget to add a text?");
                    return;
                }
                colorTexts[i].ApplyColor();
            }
            // Returning here is what keeps the not-ready warning below from being logged after a
            // successful pass.
            return;
        }
        UnityEngine.Debug.LogWarning("ColorObject attempted to access ColorStyleUtil.instance before it was ready. Instance isn't ready before start()");
    }
}
