// Stand-in for TextMeshPro's TextMeshProUGUI component (TMPro), written from the calls the project makes.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
