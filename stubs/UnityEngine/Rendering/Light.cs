// Stand-in for UnityEngine.Light (Unity 4 API), headless: the light's settings kept as state; nothing is lit.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        private LightType lightType = LightType.Point;
        private Color lightColor = Color.white;
        private float lightIntensity = 1f;
        private float lightRange = 10f;
        private float lightSpotAngle = 30f;
        private LightShadows lightShadows = LightShadows.None;
        private float lightShadowStrength = 1f;
        private float lightShadowBias = 0.05f;
        private float lightShadowSoftness = 4f;
        private float lightShadowSoftnessFade = 1f;
        private LightRenderMode lightRenderMode = LightRenderMode.Auto;
        private int lightCullingMask = -1;
        private bool lightAlreadyLightmapped;
        private Texture lightCookie;

        public LightType type
        {
            get { return lightType; }
            set { lightType = value; }
        }

        public Color color
        {
            get { return lightColor; }
            set { lightColor = value; }
        }

        public float intensity
        {
            get { return lightIntensity; }
            set { lightIntensity = value; }
        }

        public float range
        {
            get { return lightRange; }
            set { lightRange = value; }
        }

        public float spotAngle
        {
            get { return lightSpotAngle; }
            set { lightSpotAngle = value; }
        }

        public LightShadows shadows
        {
            get { return lightShadows; }
            set { lightShadows = value; }
        }

        public float shadowStrength
        {
            get { return lightShadowStrength; }
            set { lightShadowStrength = value; }
        }

        public float shadowBias
        {
            get { return lightShadowBias; }
            set { lightShadowBias = value; }
        }

        public float shadowSoftness
        {
            get { return lightShadowSoftness; }
            set { lightShadowSoftness = value; }
        }

        public float shadowSoftnessFade
        {
            get { return lightShadowSoftnessFade; }
            set { lightShadowSoftnessFade = value; }
        }

        public LightRenderMode renderMode
        {
            get { return lightRenderMode; }
            set { lightRenderMode = value; }
        }

        public int cullingMask
        {
            get { return lightCullingMask; }
            set { lightCullingMask = value; }
        }

        public bool alreadyLightmapped
        {
            get { return lightAlreadyLightmapped; }
            set { lightAlreadyLightmapped = value; }
        }

        public Texture cookie
        {
            get { return lightCookie; }
            set { lightCookie = value; }
        }
    }
}
