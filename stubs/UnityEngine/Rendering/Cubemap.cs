// Stand-in for UnityEngine.Cubemap (Unity 4 API), headless: a cube texture with its face size and format; nothing is rendered into it.
namespace UnityEngine
{
    public class Cubemap : Texture
    {
        private readonly int size;

        public Cubemap(int size, TextureFormat format, bool mipmap)
        {
            this.size = size;
        }

        public override int width
        {
            get { return size; }
        }

        public override int height
        {
            get { return size; }
        }
    }
}
