// Stand-in for UnityEngine.GameObject.CreatePrimitive (Unity 4 API), headless: a GameObject with MeshFilter, MeshRenderer and the primitive's collider, over a real built-in mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material defaultDiffuse;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMesh(type);
            if (defaultDiffuse == null)
            {
                defaultDiffuse = new Material(Shader.Find("Diffuse"));
                defaultDiffuse.name = "Default-Diffuse";
            }
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultDiffuse;
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    go.AddComponent<MeshCollider>().sharedMesh = PrimitiveMesh(type);
                    break;
                default:
                    throw new NotSupportedException("CreatePrimitive(" + type + ")");
            }
            return go;
        }

        private static Mesh PrimitiveMesh(PrimitiveType type)
        {
            Mesh mesh;
            if (primitiveMeshes.TryGetValue(type, out mesh) && mesh != null)
            {
                return mesh;
            }
            switch (type)
            {
                case PrimitiveType.Sphere:
                    mesh = SphereMesh();
                    break;
                case PrimitiveType.Cube:
                    mesh = CubeMesh();
                    break;
                case PrimitiveType.Plane:
                    mesh = GridMesh(10f, 10);
                    break;
                case PrimitiveType.Quad:
                    mesh = QuadMesh();
                    break;
                // Unlike Unity, which also builds Capsule and Cylinder primitives, this stub
                // throws NotSupportedException for them; CreatePrimitive calls this before its own
                // collider switch, so the throw comes from here.
                default:
                    throw new NotSupportedException("CreatePrimitive(" + type + ")");
            }
            mesh.name = type.ToString();
            primitiveMeshes[type] = mesh;
            return mesh;
        }

        private static Mesh GridMesh(float size, int cells)
        {
            int row = cells + 1;
            Vector3[] vertices = new Vector3[row * row];
            Vector2[] uv = new Vector2[vertices.Length];
            Vector3[] normals = new Vector3[vertices.Length];
            for (int z = 0; z < row; z++)
            {
                for (int x = 0; x < row; x++)
                {
                    int i = z * row + x;
                    float u = (float)x / cells;
                    float v = (float)z / cells;
                    vertices[i] = new Vector3((u - 0.5f) * size, 0f, (v - 0.5f) * size);
                    uv[i] = new Vector2(u, v);
                    normals[i] = Vector3.up;
                }
            }
            List<int> triangles = new List<int>();
            for (int z = 0; z < cells; z++)
            {
                for (int x = 0; x < cells; x++)
                {
                    int a = z * row + x;
                    int b = a + 1;
                    int c = a + row;
                    int d = c + 1;
                    triangles.AddRange(new[] { a, c, b, b, c, d });
                }
            }
            return Build(vertices, normals, uv, triangles.ToArray());
        }

        private static Mesh QuadMesh()
        {
            Vector3[] vertices =
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f)
            };
            Vector3[] normals = { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
            Vector2[] uv = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            return Build(vertices, normals, uv, new[] { 0, 2, 1, 1, 2, 3 });
        }

        private static Mesh CubeMesh()
        {
            Vector3[] faceNormals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            foreach (Vector3 n in faceNormals)
            {
                Vector3 t = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                t = Vector3.Cross(n, t).normalized;
                Vector3 b = Vector3.Cross(t, n);
                int start = vertices.Count;
                for (int j = 0; j < 4; j++)
                {
                    float su = (j & 1) == 0 ? -1f : 1f;
                    float sv = (j & 2) == 0 ? -1f : 1f;
                    vertices.Add((n + t * su + b * sv) * 0.5f);
                    normals.Add(n);
                    uv.Add(new Vector2((su + 1f) * 0.5f, (sv + 1f) * 0.5f));
                }
                triangles.AddRange(new[] { start, start + 2, start + 1, start + 1, start + 2, start + 3 });
            }
            return Build(vertices.ToArray(), normals.ToArray(), uv.ToArray(), triangles.ToArray());
        }

        private static Mesh SphereMesh()
        {
            const int rings = 16;
            const int segments = 24;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            for (int r = 0; r <= rings; r++)
            {
                float theta = Mathf.PI * r / rings;
                for (int s = 0; s <= segments; s++)
                {
                    float phi = 2f * Mathf.PI * s / segments;
                    Vector3 n = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    vertices.Add(n * 0.5f);
                    normals.Add(n);
                    uv.Add(new Vector2((float)s / segments, 1f - (float)r / rings));
                }
            }
            List<int> triangles = new List<int>();
            for (int r = 0; r < rings; r++)
            {
                for (int s = 0; s < segments; s++)
                {
                    int a = r * (segments + 1) + s;
                    int b = a + segments + 1;
                    AddOutward(triangles, vertices, a, b, a + 1);
                    AddOutward(triangles, vertices, a + 1, b, b + 1);
                }
            }
            return Build(vertices.ToArray(), normals.ToArray(), uv.ToArray(), triangles.ToArray());
        }

        private static void AddOutward(List<int> triangles, List<Vector3> vertices, int a, int b, int c)
        {
            Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
            if (face.sqrMagnitude < 1e-12f)
            {
                return;
            }
            if (Vector3.Dot(face, vertices[a] + vertices[b] + vertices[c]) < 0f)
            {
                triangles.AddRange(new[] { a, c, b });
            }
            else
            {
                triangles.AddRange(new[] { a, b, c });
            }
        }

        private static Mesh Build(Vector3[] vertices, Vector3[] normals, Vector2[] uv, int[] triangles)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = triangles;
            return mesh;
        }
    }
}
