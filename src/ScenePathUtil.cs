using UnityEngine;

/// <summary>
/// Names objects by where they sit in the scene, for log messages.
/// </summary>
public static class ScenePathUtil
{
    /// <summary>
    /// The names from the root down to transform, joined with '/', e.g. "Canvas/Dropdown/Item".
    /// </summary>
    public static string GetTransformScenePath(this Transform transform)
    {
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }
}
