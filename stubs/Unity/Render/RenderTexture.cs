// Stand-in for the engine's RenderTexture (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    /// <summary>A texture a camera would draw into; here it holds only its size.</summary>
    public class RenderTexture : Texture
    {
    }
}
