using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// Frame prefabs and anchor/pivot values for the code-built UI.
/// </summary>
public static class UIBuilderUtil
{
    /// <summary>
    /// Instantiates the frame prefab that carries the given layout group under the parent.
    /// </summary>
    public static UIBuilderFrame InstantiateNewFrame(Transform parent, UIBuilderLayoutGroup layoutGroup)
    {
        var vars = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance;
        GameObject prefab;
        switch (layoutGroup)
        {
            case UIBuilderLayoutGroup.Horizontal:
                prefab = vars.UIBuilderFramePrefabHorLayout;
                break;
            case UIBuilderLayoutGroup.Vertical:
                prefab = vars.UIBuilderFramePrefabVerLayout;
                break;
            case UIBuilderLayoutGroup.Grid:
                prefab = vars.UIBuilderFramePrefabGridLayout;
                break;
            default:
                prefab = vars.UIBuilderFramePrefab;
                break;
        }
        return Object.Instantiate(prefab, parent).GetComponent<UIBuilderFrame>();
    }

    /// <summary>
    /// x is the min anchor and y the max anchor on the horizontal axis.
    /// </summary>
    public static Vector2 GetAnchorX(UIBuilderAnchorX anchor)
    {
        switch (anchor)
        {
            case UIBuilderAnchorX.Left:
                return new Vector2(0f, 0f);
            case UIBuilderAnchorX.Right:
                return new Vector2(1f, 1f);
            case UIBuilderAnchorX.Stretch:
                return new Vector2(0f, 1f);
            default:
                return new Vector2(0.5f, 0.5f);
        }
    }

    /// <summary>
    /// x is the min anchor and y the max anchor on the vertical axis.
    /// </summary>
    public static Vector2 GetAnchorY(UIBuilderAnchorY anchor)
    {
        switch (anchor)
        {
            case UIBuilderAnchorY.Top:
                return new Vector2(1f, 1f);
            case UIBuilderAnchorY.Bottom:
                return new Vector2(0f, 0f);
            case UIBuilderAnchorY.Stretch:
                return new Vector2(0f, 1f);
            default:
                return new Vector2(0.5f, 0.5f);
        }
    }

    public static float GetPivotX(UIBuilderPivotX pivot)
    {
        return pivot == UIBuilderPivotX.Left ? 0f : pivot == UIBuilderPivotX.Right ? 1f : 0.5f;
    }

    public static float GetPivotY(UIBuilderPivotY pivot)
    {
        return pivot == UIBuilderPivotY.Bottom ? 0f : pivot == UIBuilderPivotY.Top ? 1f : 0.5f;
    }
}
