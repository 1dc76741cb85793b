// Stand-in for TextMeshPro's TMP_FontAsset (TMPro), written from the calls the project makes.
namespace TMPro
{
    /// <summary>A named font reference; no glyph data, since nothing is rendered.</summary>
    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }
}
