using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the alpha of a graphic, and of a second fade target, from alphaStart to alphaEnd.
/// </summary>
[System.Serializable]
public class TweenSelectorOperatorFade : TweenSelectorOperator
{
    public Graphic Graphic;
    public Graphic FadeTarget;
    public float alphaStart;
    public float alphaEnd = 1f;

    public override void Apply(float value)
    {
        var alpha = Mathf.Lerp(alphaStart, alphaEnd, value);
        SetAlpha(Graphic, alpha);
        SetAlpha(FadeTarget, alpha);
    }

    private static void SetAlpha(Graphic graphic, float alpha)
    {
        if (graphic == null)
        {
            return;
        }
        var color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }
}
