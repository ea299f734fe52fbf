// Stand-in for UnityEngine.Camera (Unity 4 API), headless: real projection math (WorldToScreenPoint, ScreenPointToRay, ViewportPointToRay) over Screen or the target texture; rendering draws nothing but the clear colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float cameraFieldOfView = 60f;
        private float cameraNear = 0.3f;
        private float cameraFar = 1000f;
        private bool cameraOrthographic;
        private float cameraOrthographicSize = 5f;
        private float cameraDepth;
        private int cameraCullingMask = -1;
        private Rect cameraRect = new Rect(0f, 0f, 1f, 1f);
        private RenderTexture cameraTarget;
        private Color cameraBackground = new Color(0.192f, 0.302f, 0.475f, 0.02f);

        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                for (int i = 0; i < cameras.Length; i++)
                {
                    if (cameras[i].gameObject.tag == "MainCamera")
                    {
                        return cameras[i];
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled)
                    {
                        cameras.Add(camera);
                    }
                }
                List<Camera> sorted = new List<Camera>(cameras.Count);
                foreach (Camera camera in cameras)
                {
                    int at = sorted.Count;
                    while (at > 0 && sorted[at - 1].cameraDepth > camera.cameraDepth)
                    {
                        at--;
                    }
                    sorted.Insert(at, camera);
                }
                return sorted.ToArray();
            }
        }

        public float fieldOfView
        {
            get { return cameraFieldOfView; }
            set { cameraFieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return cameraNear; }
            set { cameraNear = value; }
        }

        public float farClipPlane
        {
            get { return cameraFar; }
            set { cameraFar = value; }
        }

        public bool orthographic
        {
            get { return cameraOrthographic; }
            set { cameraOrthographic = value; }
        }

        public float orthographicSize
        {
            get { return cameraOrthographicSize; }
            set { cameraOrthographicSize = value; }
        }

        public float depth
        {
            get { return cameraDepth; }
            set { cameraDepth = value; }
        }

        public int cullingMask
        {
            get { return cameraCullingMask; }
            set { cameraCullingMask = value; }
        }

        public Rect rect
        {
            get { return cameraRect; }
            set { cameraRect = value; }
        }

        public Color backgroundColor
        {
            get { return cameraBackground; }
            set { cameraBackground = value; }
        }

        internal static Color screenColor
        {
            get
            {
                Color color = Color.black;
                foreach (Camera camera in allCameras)
                {
                    if (camera.cameraTarget == null)
                    {
                        color = camera.cameraBackground;
                    }
                }
                return color;
            }
        }

        public RenderTexture targetTexture
        {
            get { return cameraTarget; }
            set { cameraTarget = value; }
        }

        public Rect pixelRect
        {
            get
            {
                float targetWidth = cameraTarget != null ? cameraTarget.width : Screen.width;
                float targetHeight = cameraTarget != null ? cameraTarget.height : Screen.height;
                float xMin = Mathf.Clamp01(cameraRect.xMin);
                float yMin = Mathf.Clamp01(cameraRect.yMin);
                float xMax = Mathf.Clamp01(cameraRect.xMax);
                float yMax = Mathf.Clamp01(cameraRect.yMax);
                return new Rect(xMin * targetWidth, yMin * targetHeight,
                    Mathf.Max(0f, xMax - xMin) * targetWidth, Mathf.Max(0f, yMax - yMin) * targetHeight);
            }
        }

        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Quaternion rotation = transform.rotation;
            Vector3 d = position - transform.position;
            float x = Vector3.Dot(d, rotation * Vector3.right);
            float y = Vector3.Dot(d, rotation * Vector3.up);
            float z = Vector3.Dot(d, rotation * Vector3.forward);
            float halfHeight = cameraOrthographic ? cameraOrthographicSize : z * HalfFovTan();
            float halfWidth = halfHeight * aspect;
            Rect r = pixelRect;
            float vx = 0.5f + 0.5f * x / halfWidth;
            float vy = 0.5f + 0.5f * y / halfHeight;
            return new Vector3(r.x + vx * r.width, r.y + vy * r.height, z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect r = pixelRect;
            float vx = r.width > 0f ? (position.x - r.x) / r.width : 0.5f;
            float vy = r.height > 0f ? (position.y - r.y) / r.height : 0.5f;
            return ViewportPointToRay(new Vector3(vx, vy, position.z));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Quaternion rotation = transform.rotation;
            Vector3 right = rotation * Vector3.right;
            Vector3 up = rotation * Vector3.up;
            Vector3 forward = rotation * Vector3.forward;
            float sx = position.x * 2f - 1f;
            float sy = position.y * 2f - 1f;
            if (cameraOrthographic)
            {
                Vector3 origin = transform.position
                    + right * (sx * cameraOrthographicSize * aspect)
                    + up * (sy * cameraOrthographicSize)
                    + forward * cameraNear;
                return new Ray(origin, forward);
            }
            float t = HalfFovTan();
            Vector3 direction = right * (sx * t * aspect) + up * (sy * t) + forward;
            return new Ray(transform.position + direction * cameraNear, direction);
        }

        /// <summary>
        /// Unlike Unity's Render, which draws the scene through this camera, this only fills the
        /// target texture with the background colour and marks it created; with no target texture
        /// it does nothing at all.
        /// </summary>
        public void Render()
        {
            if (cameraTarget != null)
            {
                cameraTarget.MarkDrawn();
                cameraTarget.content = cameraBackground;
            }
        }

        /// <summary>
        /// Unlike Unity, which renders the scene into the cubemap faces chosen by faceMask, this
        /// draws nothing, ignores faceMask and returns true for any non-null cubemap.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap, int faceMask)
        {
            return cubemap != null;
        }

        private float HalfFovTan()
        {
            return Mathf.Tan(cameraFieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
