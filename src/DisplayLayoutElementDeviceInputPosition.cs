/*
 * Moves an object between its starting world position and a target transform by the combined
 * device input. Setup records the start position, and each InputUpdated shapes the input with the
 * chosen tween curve and interpolates toward positionTarget.
 */
using UnityEngine;

public class DisplayLayoutElementDeviceInputPosition : DisplayLayoutElementDeviceInputBase
{

    [SerializeField]
    private GameObject positionObject;
    [SerializeField]
    Transform positionTarget;

    [SerializeField]
    TweenType positionChangeMethod = TweenType.NONE;
    [SerializeField]
    TweenLinear tweenLinear;
    [SerializeField]
    TweenExponential tweenExponential;
    [SerializeField]
    TweenSigmoid tweenSigmoid;

    Vector3 currentPos;
    Vector3 initialPostiton;

    TweenBase tween;
    protected override void InputUpdated(float input)
    {
        currentPos = GetTweenPosition(input);
        // Written every frame, so anything else moving this object is overridden.
        positionObject.transform.position = currentPos;
    }
    
    private Vector3 GetTweenPosition(float tweenTime)
    {
        float tweenedValue = 0;
        switch (positionChangeMethod)
        {
            case TweenType.NONE:
                // With no tween the stored position, the start position from Setup, is returned,
                // so the object stays put.
                return currentPos;
            case TweenType.LINEAR:
                tweenedValue = tweenLinear.TweenValue(tweenTime);
                break;
            case TweenType.EXPONENTIAL:
                tweenedValue = tweenExponential.TweenValue(tweenTime);
                break;
            case TweenType.SIGMOID:
                tweenedValue = tweenSigmoid.TweenValue(tweenTime);
                break;
        }

        // Vector3.Lerp clamps the factor to 0 to 1, so a tweened value of 0.5 puts the object
        // midway.
        return Vector3.Lerp(initialPostiton, positionTarget.position, tweenedValue);
    }

    protected override void Setup()
    {
        if(positionObject == null)
        {
            // Falls back to the object carrying this component.
            positionObject = this.gameObject;
            if (positionObject == null)
            {
                Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
                gameObject.SetActive(false);
                return;
            }
        }

        // World position captured once; later parent movement does not shift the start point.
        initialPostiton = positionObject.transform.position;
        currentPos = initialPostiton;
    }
}
