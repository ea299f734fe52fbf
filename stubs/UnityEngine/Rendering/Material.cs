// Stand-in for UnityEngine.Material (Unity 4 API), headless: a shader and a real store of colour, vector, float and texture properties; drawing passes do nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private const string MainColor = "_Color";
        private const string MainTexture = "_MainTex";

        private Shader materialShader;
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        internal Renderer instanceOwner;

        public Material(Shader shader)
        {
            materialShader = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            name = source.name;
            materialShader = source.materialShader;
            vectors = new Dictionary<string, Vector4>(source.vectors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Shader shader
        {
            get { return materialShader; }
            set { materialShader = value; }
        }

        public Color color
        {
            get { return GetColor(MainColor); }
            set { SetColor(MainColor, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTexture); }
            set { SetTexture(MainTexture, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(MainTexture); }
            set { SetTextureOffset(MainTexture, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(MainTexture); }
            set { SetTextureScale(MainTexture, value); }
        }

        public void SetColor(string propertyName, Color color)
        {
            vectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a);
        }

        public Color GetColor(string propertyName)
        {
            Vector4 v;
            if (vectors.TryGetValue(propertyName, out v))
            {
                return new Color(v.x, v.y, v.z, v.w);
            }
            return propertyName == MainColor ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            vectors[propertyName] = vector;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float f;
            return floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            textures[propertyName] = texture;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            offsets[propertyName] = offset;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            scales[propertyName] = scale;
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 v;
            return scales.TryGetValue(propertyName, out v) ? v : Vector2.one;
        }

        /// <summary>
        /// Unlike Unity, where SetPass activates a shader pass for drawing, this activates nothing,
        /// ignores the pass index and always returns true.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
