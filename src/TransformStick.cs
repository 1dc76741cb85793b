/*
 * Pins a transform to the world position, world rotation and local scale it had when last enabled,
 * reapplying the chosen parts from Update, LateUpdate or OnGUI, whichever are switched on.
 */
using UnityEngine;

public class TransformStick : MonoBehaviour
{
    Vector3 position;
    Quaternion rotation;
    Vector3 scale;

    [SerializeField] bool stickPosition = true;
    [SerializeField] bool stickRotation = true;
    [SerializeField] bool stickScale = true;

    [SerializeField] bool onUpdate;
    [SerializeField] bool onLateUpdate;
    /// <summary>
    /// OnGUI can run several times per frame, so this default reapplies the pose more than once a
    /// frame.
    /// </summary>
    [SerializeField] bool onGui = true;
    void OnEnable()
    {
        // Captured on every enable, so disabling and re-enabling adopts the transform's current
        // pose as the pinned one.
        position = transform.position;
        rotation = transform.rotation;
        scale = transform.localScale;
    }
    // Update is called once per frame
    void Update()
    {
        if (onUpdate)
        {
            Stick();
        }
    }

    void OnGUI()
    {
        if (onGui)
        {
            Stick();
        }
    }
    void LateUpdate()
    {
        if (onLateUpdate)
        {
            Stick();
        }
    }

    void Stick()
    {
        if (stickPosition)
        {
            transform.position = position;
        }
        if (stickRotation)
        {
            transform.rotation = rotation;
        }
        if (stickScale)
        {
            transform.localScale = scale;
        }
    }
}
