// Stand-in for the engine's Material (UnityEngine), written from the calls the project makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader with named property values. color is "_Color" (white at first) and mainTexture
    /// "_MainTex".
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            properties["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        /// <summary>
        /// Here this is true for any name given a value through a setter, and true for _Color from
        /// construction, even with a null shader. In the engine the answer comes from the
        /// properties the shader declares, whatever has been set.
        /// </summary>
        public bool HasProperty(string name)
        {
            return properties.ContainsKey(name);
        }

        public void SetColor(string name, Color value)
        {
            properties[name] = value;
        }

        public Color GetColor(string name)
        {
            return properties.TryGetValue(name, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            properties[name] = value;
        }

        public float GetFloat(string name)
        {
            return properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return properties.TryGetValue(name, out object v) ? v as Texture : null;
        }
    }
}
