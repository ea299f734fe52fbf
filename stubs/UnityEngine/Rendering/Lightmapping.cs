// Stand-in for UnityEngine.LightmapData and LightmapSettings (Unity 4 API), headless: the scene's lightmap list kept as state.
namespace UnityEngine
{
    public sealed class LightmapData
    {
        private Texture2D far;
        private Texture2D near;

        public Texture2D lightmapFar
        {
            get { return far; }
            set { far = value; }
        }

        public Texture2D lightmapNear
        {
            get { return near; }
            set { near = value; }
        }
    }

    public sealed class LightmapSettings : Object
    {
        private static LightmapData[] sceneLightmaps = new LightmapData[0];

        private LightmapSettings()
        {
        }

        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])sceneLightmaps.Clone(); }
            set { sceneLightmaps = value != null ? (LightmapData[])value.Clone() : new LightmapData[0]; }
        }
    }
}
