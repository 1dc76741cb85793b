// Stand-in for the engine's UI VerticalLayoutGroup (UnityEngine.UI), written from the calls the project makes.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
