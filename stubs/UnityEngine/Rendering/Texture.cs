// Stand-in for UnityEngine.Texture (Unity 4 API), headless: the base of every texture, with its size and filter mode.
namespace UnityEngine
{
    public class Texture : Object
    {
        private FilterMode filter = FilterMode.Bilinear;

        public virtual int width
        {
            get { return 0; }
        }

        public virtual int height
        {
            get { return 0; }
        }

        public FilterMode filterMode
        {
            get { return filter; }
            set { filter = value; }
        }
    }
}
