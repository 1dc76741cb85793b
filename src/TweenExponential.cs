using UnityEngine;

/// <summary>
/// Exponential ease-in: slow at the start and steep at the end. An exponent below 1 turns the
/// curve the other way.
/// </summary>
[System.Serializable]
public class TweenExponential : TweenBase
{
    public float exponent = 2f;

    protected override float Curve(float time)
    {
        return Mathf.Pow(Mathf.Clamp01(time), exponent);
    }
}
