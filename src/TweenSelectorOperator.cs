/// <summary>
/// What a tween selector animates: it applies a tweened value from 0 (start) to 1 (end).
/// </summary>
[System.Serializable]
public abstract class TweenSelectorOperator
{
    public abstract void Apply(float value);
}
