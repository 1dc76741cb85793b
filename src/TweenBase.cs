/// <summary>
/// A tween maps a time from 0 to 1 onto a value from 0 to 1; each kind shapes the curve between
/// the two ends.
/// </summary>
[System.Serializable]
public abstract class TweenBase
{
    public abstract float TweenValue(float time);
}
