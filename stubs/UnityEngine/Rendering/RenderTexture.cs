// Stand-in for UnityEngine.RenderTexture (Unity 4 API), headless: a render target that keeps its size, format and created state; a camera's render only clears it to the camera's colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();
        private static RenderTexture activeTexture;

        private readonly int w;
        private readonly int h;
        private readonly int depthBits;
        private readonly RenderTextureFormat textureFormat;
        private bool created;
        internal Color content = Color.black;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        private RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width;
            h = height;
            depthBits = depth;
            textureFormat = format;
        }

        public override int width
        {
            get { return w; }
        }

        public override int height
        {
            get { return h; }
        }

        public static RenderTexture active
        {
            get { return activeTexture; }
            set
            {
                activeTexture = value;
                if (value != null)
                {
                    value.created = true;
                }
            }
        }

        public bool IsCreated()
        {
            return created;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < freeTemporaries.Count; i++)
            {
                RenderTexture rt = freeTemporaries[i];
                if (rt == null)
                {
                    freeTemporaries.RemoveAt(i--);
                    continue;
                }
                if (rt.w == width && rt.h == height && rt.depthBits == depthBuffer && rt.textureFormat == format)
                {
                    freeTemporaries.RemoveAt(i);
                    rt.created = true;
                    return rt;
                }
            }
            RenderTexture fresh = new RenderTexture(width, height, depthBuffer, format);
            fresh.created = true;
            return fresh;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || freeTemporaries.Contains(temp))
            {
                return;
            }
            temp.created = false;
            if (activeTexture == temp)
            {
                activeTexture = null;
            }
            // Released textures stay in this pool until a matching GetTemporary reuses them,
            // unlike Unity, which destroys temporaries that stay unused for a few frames.
            freeTemporaries.Add(temp);
        }

        internal void MarkDrawn()
        {
            created = true;
        }
    }
}
