// Stand-in for the engine's MeshRenderer (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    /// <summary>Draws nothing; holds the material whose colours the project sets.</summary>
    public class MeshRenderer : Component
    {
        private Material instanceMaterial;

        /// <summary>The renderer's own material, made on first use as in the engine.</summary>
        public Material material
        {
            get => instanceMaterial ??= new Material((Shader)null);
            set => instanceMaterial = value;
        }
    }
}
