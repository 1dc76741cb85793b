using System;
using UnityEngine;

/// <summary>
/// A tween maps a time from 0 to 1 onto a value from 0 to 1; each kind shapes the curve between
/// the two ends. With normalizeTweenTime the time is first mapped from normalizationRangeMin..Max
/// onto 0..1 (clamped); it is then multiplied by timeScale, and invertTween turns the result
/// upside down.
/// </summary>
[System.Serializable]
public abstract class TweenBase
{
    public bool invertTween;
    public bool normalizeTweenTime;
    public float normalizationRangeMin;
    public float normalizationRangeMax = 1f;
    public float timeScale = 1f;

    public float TweenValue(float time)
    {
        if (normalizeTweenTime)
        {
            time = NormalizationUtil.GetNormalizedValue(time, normalizationRangeMin, normalizationRangeMax, true);
        }
        var value = Curve(time * timeScale);
        return invertTween ? 1f - value : value;
    }

    protected abstract float Curve(float time);

    /// <summary>The tween class for a tween type, or null for a type with no curve.</summary>
    public static Type GetTweenObjectType(TweenType tweenType)
    {
        switch (tweenType)
        {
            case TweenType.LINEAR:
                return typeof(TweenLinear);
            case TweenType.EXPONENTIAL:
                return typeof(TweenExponential);
            case TweenType.SIGMOID:
                return typeof(TweenSigmoid);
            case TweenType.EXPONENTIALSPLIT:
                return typeof(TweenExponentialSplit);
            case TweenType.BLINK:
                return typeof(TweenBlink);
            default:
                return null;
        }
    }
}
