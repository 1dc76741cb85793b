using UnityEngine;

/// <summary>
/// One tween of a playlist: after a delay it runs for its duration, shaping time with its tween
/// and applying the value through the operator of its operator type.
/// </summary>
[System.Serializable]
public class TweenSelector
{
    public TweenSelectorOperatorType OperatorType;
    public Tween tween = new Tween();
    public float delay;
    public float duration = 1f;

    [SerializeReference] private TweenSelectorOperator _selectorOperator;

    /// <summary>The operator for OperatorType, made on first use; null for a type with none.</summary>
    public TweenSelectorOperator selectorOperator
    {
        get
        {
            if (_selectorOperator == null)
            {
                _selectorOperator = OperatorType switch
                {
                    TweenSelectorOperatorType.POSITIONTARGET => new TweenSelectorOperatorPositionTarget(),
                    TweenSelectorOperatorType.FADE => new TweenSelectorOperatorFade(),
                    _ => null
                };
            }
            return _selectorOperator;
        }
    }

    public float EndTime => delay + duration;

    /// <summary>Applies the tween at a time since the playlist started.</summary>
    public void Apply(float playlistTime)
    {
        var time = duration > 0f ? Mathf.Clamp01((playlistTime - delay) / duration) : 1f;
        selectorOperator?.Apply(tween.TweenValue(time));
    }
}
