// Stand-in for TextMeshPro's world-space TextMeshPro component (TMPro), written from the calls the project makes.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
