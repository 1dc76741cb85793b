using UnityEngine;

/// <summary>Straight line: the value is the time, clamped to 0..1.</summary>
[System.Serializable]
public class TweenLinear : TweenBase
{
    protected override float Curve(float time)
    {
        return Mathf.Clamp01(time);
    }
}
