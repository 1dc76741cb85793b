/*
 * Destroys every child of its object, and optionally the object itself, at Start, on enable or on
 * disable, depending on which flags are set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class DestroyChildren : MonoBehaviour
{
    public bool destroyChildrenOnStart;
    public bool destroyChildrenOnEnable;
    public bool destroyChildrenOnDisable;
    public bool destroyParentToo;

    // Start is called before the first frame update
    void Start()
    {
        if (destroyChildrenOnStart)
        {
            DestroyChildrenNow();
        }
    }

    private void OnEnable()
    {
        if (destroyChildrenOnEnable)
        {
            DestroyChildrenNow();
        }
    }

    private void OnDisable()
    {
        if (destroyChildrenOnDisable)
        {
            DestroyChildrenNow();
        }
    }

    void DestroyChildrenNow()
    {
        // Destroy is deferred until the end of the frame, so the children stay in the transform
        // while it is being enumerated.
        foreach (Transform child in this.transform)
        {
            Destroy(child.gameObject);
        }

        if (destroyParentToo)
        {
            Destroy(gameObject);
        }
    }
}
