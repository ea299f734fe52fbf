// Stand-in for UnityEngine.Shader (Unity 4 API), headless: shaders are not compiled; Find hands out one Shader per name and never null.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (name == null)
            {
                name = string.Empty;
            }
            lock (shaders)
            {
                Shader shader;
                if (!shaders.TryGetValue(name, out shader) || shader == null)
                {
                    shader = new Shader();
                    shader.name = name;
                    shaders[name] = shader;
                }
                return shader;
            }
        }
    }
}
