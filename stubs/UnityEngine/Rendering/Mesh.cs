// Stand-in for UnityEngine.Mesh (Unity 4 API), headless: vertex channels and triangles kept as data (getters hand out copies, like Unity), real bounds and normals.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private int[] meshTriangles = new int[0];
        private Vector3[] meshNormals = new Vector3[0];
        private Vector4[] meshTangents = new Vector4[0];
        private Vector2[] meshUv = new Vector2[0];
        private Vector2[] meshUv2 = new Vector2[0];
        private Bounds meshBounds;

        internal MeshFilter instanceOwner;

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            set
            {
                Vector3[] v = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                for (int i = 0; i < meshTriangles.Length; i++)
                {
                    if (meshTriangles[i] >= v.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                }
                if (v.Length != meshVertices.Length)
                {
                    meshNormals = Resized(meshNormals, v.Length);
                    meshTangents = Resized(meshTangents, v.Length);
                    meshUv = Resized(meshUv, v.Length);
                    meshUv2 = Resized(meshUv2, v.Length);
                }
                meshVertices = v;
            }
        }

        public int[] triangles
        {
            get { return (int[])meshTriangles.Clone(); }
            set
            {
                int[] t = value != null ? (int[])value.Clone() : new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                for (int i = 0; i < t.Length; i++)
                {
                    if (t[i] < 0 || t[i] >= meshVertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                meshTriangles = t;
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            set { meshNormals = Channel(value, "normals", meshNormals); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])meshTangents.Clone(); }
            set { meshTangents = Channel(value, "tangents", meshTangents); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])meshUv.Clone(); }
            set { meshUv = Channel(value, "uv", meshUv); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])meshUv2.Clone(); }
            set { meshUv2 = Channel(value, "uv2", meshUv2); }
        }

        public int vertexCount
        {
            get { return meshVertices.Length; }
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where bounds can also be assigned; here it changes
        /// only through RecalculateBounds, which the triangles setter calls.
        /// </summary>
        public Bounds bounds
        {
            get { return meshBounds; }
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                meshBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = meshVertices[0];
            Vector3 max = meshVertices[0];
            for (int i = 1; i < meshVertices.Length; i++)
            {
                min = Vector3.Min(min, meshVertices[i]);
                max = Vector3.Max(max, meshVertices[i]);
            }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[meshVertices.Length];
            for (int i = 0; i + 2 < meshTriangles.Length; i += 3)
            {
                int a = meshTriangles[i];
                int b = meshTriangles[i + 1];
                int c = meshTriangles[i + 2];
                Vector3 face = Vector3.Cross(meshVertices[b] - meshVertices[a], meshVertices[c] - meshVertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i].Normalize();
            }
            meshNormals = n;
        }

        internal Vector3[] SharedVertices
        {
            get { return meshVertices; }
        }

        internal int[] SharedTriangles
        {
            get { return meshTriangles; }
        }

        internal Vector2[] SharedUv
        {
            get { return meshUv; }
        }

        private T[] Channel<T>(T[] value, string channelName, T[] current)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != meshVertices.Length)
            {
                Debug.LogError("Mesh." + channelName + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return current;
            }
            return (T[])value.Clone();
        }

        private static T[] Resized<T>(T[] channel, int count)
        {
            if (channel.Length == 0)
            {
                return channel;
            }
            T[] resized = new T[count];
            Array.Copy(channel, resized, Math.Min(count, channel.Length));
            return resized;
        }
    }
}
