// Stand-in for the engine's Shader (UnityEngine), written from the calls the project makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A named shader. Find gives the same instance for the same name; nothing is compiled.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                found[name] = shader;
            }
            return shader;
        }
    }
}
