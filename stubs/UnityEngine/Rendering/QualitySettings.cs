// Stand-in for UnityEngine.QualitySettings (Unity 4 API), headless: anti-aliasing and anisotropic filtering kept as state.
namespace UnityEngine
{
    public sealed class QualitySettings : Object
    {
        private static int antiAliasingSamples;
        private static AnisotropicFiltering anisotropic = AnisotropicFiltering.Enable;

        private QualitySettings()
        {
        }

        public static int antiAliasing
        {
            get { return antiAliasingSamples; }
            set { antiAliasingSamples = value; }
        }

        public static AnisotropicFiltering anisotropicFiltering
        {
            get { return anisotropic; }
            set { anisotropic = value; }
        }
    }
}
