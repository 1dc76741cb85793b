/*
 * Forces an immediate layout rebuild of a frame's RectTransform, so its sizes are current without
 * waiting.
 */
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;

public class UIBuilderFrameRebuilderUtil : SingletonMonoBehaviour<UIBuilderFrameRebuilderUtil>
{
    public static void RebuildFrame(UIBuilderFrame frame)
    {
        var rect = frame.gameObject.GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }
}
