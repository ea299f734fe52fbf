// Stand-in for UnityEngine.RenderSettings (Unity 4 API), headless: the scene's skybox material kept as state.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        private static Material sceneSkybox;

        private RenderSettings()
        {
        }

        public static Material skybox
        {
            get { return sceneSkybox; }
            set { sceneSkybox = value; }
        }
    }
}
