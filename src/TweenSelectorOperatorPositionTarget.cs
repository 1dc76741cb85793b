using UnityEngine;

/// <summary>
/// Moves a transform from where it stood at the start of the tween to a target transform's
/// position.
/// </summary>
[System.Serializable]
public class TweenSelectorOperatorPositionTarget : TweenSelectorOperator
{
    public Transform OperatorTransform;
    public Transform target;
    private Vector3 startPosition;

    public override void Apply(float value)
    {
        if (OperatorTransform == null || target == null)
        {
            return;
        }
        if (value <= 0f)
        {
            startPosition = OperatorTransform.position;
        }
        OperatorTransform.position = Vector3.Lerp(startPosition, target.position, value);
    }
}
