/// <summary>
/// On for the first half of each unit of time and off for the second, so a time scale of 6 over
/// a 0..1 time blinks six times.
/// </summary>
[System.Serializable]
public class TweenBlink : TweenBase
{
    protected override float Curve(float time)
    {
        return time - (float)System.Math.Floor(time) < 0.5f ? 1f : 0f;
    }
}
