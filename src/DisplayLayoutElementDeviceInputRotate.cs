/*
 * Rotates an object around chosen local axes by the combined device input, offset from its
 * starting angles. Setup records the original local Euler angles and, in wheelbase mode, hands the
 * object to WheelbaseDataMediator instead. InputUpdated rescales the input through
 * NormalizationUtil, optionally negates it, and sets each selected axis to input times its maximum
 * plus the original angle, only while rotational mode is enabled.
 */
using UnityEngine;

public class DisplayLayoutElementDeviceInputRotate : DisplayLayoutElementDeviceInputBase
{
    [SerializeField] private GameObject rotateObject;
    [SerializeField] private bool rotX;
    [SerializeField] private bool rotY;
    [SerializeField] private bool rotZ;
    
    private Vector3 originalRotation;

    /// <summary>
    /// Per-frame working angles, overwritten from originalRotation at the start of each update.
    /// </summary>
    private float newRotX = 1;
    private float newRotY = 1;
    private float newRotZ = 1;
    [SerializeField]
    private float maxRotX = 360;
    [SerializeField]
    private float maxRotY = 360;
    [SerializeField]
    private float maxRotZ = 360;
    
    
    [SerializeField]
    private bool invertRot; 

    [SerializeField]
    private float normalizationFactorMin;
    [SerializeField]
    private float normalizationFactorMax = 1;

    /// <summary>
    /// Not serialized and true by default, so rotation follows the global rotational mode setting.
    /// </summary>
    private bool onlyIfRotationalElementsEnabled = true;

    [SerializeField]
    private bool rotateByWheelbase;

    protected override void Setup()
    {
        if (rotateObject == null)
        {
            rotateObject = gameObject;

            if (rotateObject == null)
            {
                Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
                gameObject.SetActive(false);
            }
        }

        // Local angles captured once; every update rotates relative to these.
        originalRotation = rotateObject.transform.localEulerAngles;

        if (rotateByWheelbase)
        {
            WheelbaseDataMediator.AddCenterCalibrationRotationObject(rotateObject, rotX, rotY, rotZ, invertRot);
        }
    }

    public float currentInput;
    protected override void InputUpdated(float input)
    {
        if (rotateByWheelbase)
        {
            // In wheelbase mode the mediator drives the rotation, so device input is ignored.
            return;
        }

        currentInput = NormalizationUtil.GetRawValue(input, normalizationFactorMin, normalizationFactorMax, false);

        if (invertRot)
        {
            currentInput *= -1;
        }

        // Set default rotation
        newRotX = originalRotation.x;
        // Unselected axes, and all axes when rotational mode is off, keep their original angle.
        newRotY = originalRotation.y;
        newRotZ = originalRotation.z;

        // When the mode is off, the object is reset to its original angles each frame.
        if (!onlyIfRotationalElementsEnabled || MediatorDisplayLayout.GetRotationalModeEnabled())
        {
            if (rotX)
            {
                // For example, input 0.25 with maxRotX 360 and an original x of 10 gives 100
                // degrees.
                newRotX = currentInput * maxRotX + originalRotation.x;
            }
            if (rotY)
            {
                newRotY = currentInput * maxRotY + originalRotation.y;
            }
            if (rotZ)
            {
                newRotZ = currentInput * maxRotZ + originalRotation.z;
            }
        }

        rotateObject.transform.localEulerAngles = new Vector3(newRotX, newRotY, newRotZ);
    }
}
