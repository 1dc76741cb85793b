using UnityEngine;

/// <summary>
/// A transform that turns with the wheelbase, about the chosen axes, optionally the other way.
/// </summary>
[System.Serializable]
public class WheelbaseRotationObject
{
    [SerializeField] private Transform transform;
    [SerializeField] private bool rotX;
    [SerializeField] private bool rotY;
    [SerializeField] private bool rotZ;
    [SerializeField] private bool invertRot;

    public WheelbaseRotationObject(Transform transform, bool rotX, bool rotY, bool rotZ, bool invertRot)
    {
        this.transform = transform;
        this.rotX = rotX;
        this.rotY = rotY;
        this.rotZ = rotZ;
        this.invertRot = invertRot;
    }

    /// <summary>
    /// Sets the chosen axes of the local rotation to the angle in degrees; the others keep theirs.
    /// </summary>
    public void SetRotation(float degrees)
    {
        if (transform == null) return;

        float angle = invertRot ? -degrees : degrees;
        Vector3 euler = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(rotX ? angle : euler.x, rotY ? angle : euler.y, rotZ ? angle : euler.z);
    }
}
