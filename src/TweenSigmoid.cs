using UnityEngine;

/// <summary>
/// S-curve: slow at both ends and steepest at midpoint. The logistic curve is rescaled so that
/// time 0 gives 0 and time 1 gives 1.
/// </summary>
[System.Serializable]
public class TweenSigmoid : TweenBase
{
    public float steepness = 10f;
    public float midpoint = 0.5f;

    protected override float Curve(float time)
    {
        float start = Logistic(0f);
        return (Logistic(Mathf.Clamp01(time)) - start) / (Logistic(1f) - start);
    }

    private float Logistic(float time)
    {
        return 1f / (1f + Mathf.Exp(-steepness * (time - midpoint)));
    }
}
