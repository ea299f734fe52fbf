// Stand-in for UnityEngine.Renderer and MeshRenderer (Unity 4 API), headless: materials (instanced on first access of material/materials, like Unity), lightmap settings, and world bounds from the MeshFilter's mesh; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool rendererEnabled = true;
        private Material[] materialSlots = new Material[0];
        private int lightmapSlot = -1;
        private Vector4 lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
        private bool castsShadows = true;
        private bool receivesShadows = true;

        /// <summary>
        /// The flag is only stored and nothing in this stub reads it, while in Unity a disabled
        /// renderer is not drawn.
        /// </summary>
        public bool enabled
        {
            get { return rendererEnabled; }
            set { rendererEnabled = value; }
        }

        public Material sharedMaterial
        {
            get { return materialSlots.Length > 0 ? materialSlots[0] : null; }
            set
            {
                Material[] slots = materialSlots.Length > 0 ? (Material[])materialSlots.Clone() : new Material[1];
                slots[0] = value;
                materialSlots = slots;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materialSlots.Clone(); }
        }

        public Material material
        {
            get
            {
                if (materialSlots.Length == 0)
                {
                    return null;
                }
                Material[] slots = (Material[])materialSlots.Clone();
                Material instance = Instanced(slots, 0);
                materialSlots = slots;
                return instance;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] slots = (Material[])materialSlots.Clone();
                for (int i = 0; i < slots.Length; i++)
                {
                    Instanced(slots, i);
                }
                materialSlots = slots;
                return (Material[])slots.Clone();
            }
        }

        public int lightmapIndex
        {
            get { return lightmapSlot; }
            set { lightmapSlot = value; }
        }

        public Vector4 lightmapTilingOffset
        {
            get { return lightmapScaleOffset; }
            set { lightmapScaleOffset = value; }
        }

        /// <summary>
        /// Stored only, like receiveShadows: with nothing drawn, neither flag has any effect here,
        /// unlike in Unity, where they control shadow casting and receiving.
        /// </summary>
        public bool castShadows
        {
            get { return castsShadows; }
            set { castsShadows = value; }
        }

        public bool receiveShadows
        {
            get { return receivesShadows; }
            set { receivesShadows = value; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 matrix)
        {
            Vector3 center = matrix.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ax = matrix.MultiplyVector(new Vector3(e.x, 0f, 0f));
            Vector3 ay = matrix.MultiplyVector(new Vector3(0f, e.y, 0f));
            Vector3 az = matrix.MultiplyVector(new Vector3(0f, 0f, e.z));
            Vector3 extents = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(center, extents * 2f);
        }

        private Material Instanced(Material[] slots, int index)
        {
            Material shared = slots[index];
            if (shared == null || shared.instanceOwner == this)
            {
                return shared;
            }
            Material instance = new Material(shared);
            instance.name = shared.name + " (Instance)";
            instance.instanceOwner = this;
            slots[index] = instance;
            return instance;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
