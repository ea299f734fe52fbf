// Stand-in for UnityEngine.MeshFilter (Unity 4 API), headless: holds the mesh of its object; mesh hands out this filter's own copy on first read, like Unity.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh filterMesh;

        public Mesh sharedMesh
        {
            get { return filterMesh; }
            set { filterMesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (filterMesh == null)
                {
                    return null;
                }
                if (filterMesh.instanceOwner != this)
                {
                    Mesh copy = Instantiate(filterMesh);
                    copy.name = filterMesh.name + " Instance";
                    copy.instanceOwner = this;
                    filterMesh = copy;
                }
                return filterMesh;
            }
            set { filterMesh = value; }
        }
    }
}
