/*
 * Scales a transform on chosen axes by the combined device input, relative to the scale it had at
 * Setup. Unselected axes keep a factor of 1, so they stay at their original size.
 */
using UnityEngine;

public class DisplayLayoutElementDeviceInputScale : DisplayLayoutElementDeviceInputBase
{
    [SerializeField]
    private Transform transformObj;

    [SerializeField]
    private bool x;
    [SerializeField]
    private bool y;
    [SerializeField]
    private bool z;

    private float currentX = 1;
    private float currentY = 1;
    private float currentZ = 1;
    
    /// <summary>
    /// Overwritten in Setup, so an inspector value here is replaced by the transform's scale.
    /// </summary>
    public Vector3 originalScale;

    public float currentInput;
    protected override void InputUpdated(float input)
    {
        currentInput = input;

        if (x) { currentX = currentInput; }
        if (y) { currentY = currentInput; }
        if (z) { currentZ = currentInput; }

        // Input 0.5 with only x selected turns an original (2, 2, 2) into (1, 2, 2); input 0
        // collapses the axis.
        transformObj.localScale = new Vector3(currentX * originalScale.x, currentY * originalScale.y, currentZ * originalScale.z);
    }
    
    protected override void Setup()
    {
        if (transformObj == null)
        {
            // Falls back to the object carrying this component.
            transformObj = this.gameObject.GetComponent<Transform>();
            if (transformObj == null)
            {
                Debug.LogError("Can't get transform component. Disabling self.");
                this.enabled = false;
                return;
            }
        }

        originalScale = transformObj.localScale;
    }
}
