// Stand-in for UnityEngine.Graphics (Unity 4 API), headless: drawing calls draw nothing; a render texture drawn into counts as created.
namespace UnityEngine
{
    public sealed class Graphics
    {
        private Graphics()
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (dest != null)
            {
                dest.MarkDrawn();
            }
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }
    }
}
