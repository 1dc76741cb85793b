using UnityEngine;

/// <summary>
/// Exponential curve split at split: it eases in up to the split point and mirrors that ease out
/// after it. An exponent below 1 turns the curve the other way, steep at both ends.
/// </summary>
[System.Serializable]
public class TweenExponentialSplit : TweenBase
{
    public float exponent = 2f;
    public float split = 0.5f;

    protected override float Curve(float time)
    {
        time = Mathf.Clamp01(time);
        if (time < split)
        {
            return split * Mathf.Pow(time / split, exponent);
        }
        return 1f - (1f - split) * Mathf.Pow((1f - time) / (1f - split), exponent);
    }
}
