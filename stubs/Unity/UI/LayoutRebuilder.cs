// Stand-in for the engine's UI LayoutRebuilder (UnityEngine.UI), written from the calls the project makes.
namespace UnityEngine.UI
{
    /// <summary>
    /// Layout requests. There is no renderer and so no layout pass: both calls do nothing.
    /// </summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
