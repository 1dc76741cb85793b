// Stand-in for the engine's UI HorizontalLayoutGroup (UnityEngine.UI), written from the calls the project makes.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
