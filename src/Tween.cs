/// <summary>
/// A tween whose kind is chosen with tweenType; any kind without a curve here (NONE, LINEAR, ...)
/// hands the time back unchanged.
/// </summary>
[System.Serializable]
public class Tween
{
    public TweenType tweenType = TweenType.LINEAR;
    public TweenSigmoid tweenSigmoid;
    public TweenExponentialSplit tweenExponentialSplit;

    public float TweenValue(float time)
    {
        switch (tweenType)
        {
            case TweenType.SIGMOID:
                return tweenSigmoid.TweenValue(time);
            case TweenType.EXPONENTIALSPLIT:
                return tweenExponentialSplit.TweenValue(time);
            default:
                return time;
        }
    }
}
