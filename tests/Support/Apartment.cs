// Test support: a two-room apartment built as GameObjects in the hierarchy of InteConstants (ApartmentExport/Apartment/Rooms/<Room>/...).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Livingroom x 0..4 and Bedroom x 4..8, both z 0..4, walls 2.8 high facing into their room;
    /// floors and walls have MeshFilter, MeshRenderer and MeshCollider. Wall pieces: Livingroom
    /// wall_1,2 south, 3,4 east, 5 north, 6 west; Bedroom wall_1 south, 2 east, 3 north, 4,5 west.
    /// Livingroom/Doorframe holds door_joint (an opening in x=4 at z 1.5..2.5) and door_main (an
    /// opening in z=0 at x 1.5..2.5); each door has slicer/boundingBox and a lintel "collider".
    /// Every node carries an ApartmentNode, as after the first-file import. Bedroom/Furnitures/S1
    /// is the placeholder "B/Sofa/S1" at (6,0,2) with a Model/mesh box.
    /// </summary>
    public sealed class Apartment : IDisposable
    {
        public const float Height = 2.8f;
        public readonly GameObject Root = new GameObject("ApartmentExport");
        public readonly Transform Rooms, Living, Bedroom, JointDoor, MainDoor, Sofa;

        public Apartment()
        {
            Rooms = Node("Rooms", Node("Apartment", Root.transform));
            Living = Room("Livingroom", 0f, 0, 0, 1.5f, 0, 2.5f, 0, 4, 0, 4, 0, 4, 1.5f, 4, 2.5f, 4, 4, 4, 4, 0, 4, 0, 4, 0, 0);
            Bedroom = Room("Bedroom", 4f, 4, 0, 8, 0, 8, 0, 8, 4, 8, 4, 4, 4, 4, 4, 4, 2.5f, 4, 1.5f, 4, 0);
            Transform frame = Node("Doorframe", Living);
            JointDoor = Door("door_joint", frame, new Vector3(4, 0, 2), new Vector3(0.2f, 0, 1f));
            MainDoor = Door("door_main", frame, new Vector3(2, 0, 0), new Vector3(1f, 0, 0.2f));
            foreach (Transform t in Root.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.AddComponent<ApartmentNode>();
            }
            Sofa = Node("S1", Bedroom.Find("Furnitures"));
            Sofa.position = new Vector3(6, 0, 2);
            FurnitureMarker marker = Sofa.gameObject.AddComponent<FurnitureMarker>();
            marker.brand = "B";
            marker.type = "Sofa";
            marker.prefabName = "S1";
            Shape(Node("mesh", Node("Model", Sofa)), Box(new Vector3(-0.5f, 0, -0.4f), new Vector3(0.5f, 0.5f, 0.4f)), false);
        }

        public void Dispose()
        {
            Object.DestroyImmediate(Root);
        }

        public static Transform Node(string name, Transform parent)
        {
            Transform t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = Vector3.zero;
            return t;
        }

        /// <summary>Floor x0..x0+4; wall pieces as (x,z) start/end pairs, four floats each.</summary>
        private Transform Room(string name, float x0, params float[] walls)
        {
            Transform room = Node(name, Rooms);
            Shape(Node("floor", Node("Floor", room)), Quad(new Vector3(x0, 0, 0), new Vector3(x0, 0, 4), new Vector3(x0 + 4, 0, 4), new Vector3(x0 + 4, 0, 0)), true);
            Transform wall = Node("Wall", room);
            for (int i = 0; i < walls.Length; i += 4)
            {
                Vector3 a = new Vector3(walls[i], 0, walls[i + 1]), b = new Vector3(walls[i + 2], 0, walls[i + 3]), up = Vector3.up * Height;
                Shape(Node("wall_" + (i / 4 + 1), wall), Quad(a, b, b + up, a + up), true);
            }
            Node("Furnitures", room);
            return room;
        }

        /// <summary>A door at pos whose box spans size.x by size.z, 2.1 high, with a lintel up to the ceiling.</summary>
        private static Transform Door(string name, Transform frame, Vector3 pos, Vector3 size)
        {
            Transform door = Node(name, frame);
            door.position = pos;
            Vector3 half = size * 0.5f;
            Node("boundingBox", Node("slicer", door)).gameObject.AddComponent<MeshFilter>().sharedMesh = Box(-half, half + Vector3.up * 2.1f);
            Transform lintel = Node("collider", door);
            lintel.gameObject.AddComponent<MeshFilter>().sharedMesh = Box(-half + Vector3.up * 2.1f, half + Vector3.up * Height);
            lintel.gameObject.AddComponent<MeshCollider>();
            return door;
        }

        public static void Shape(Transform t, Mesh mesh, bool collider)
        {
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            t.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
            if (collider)
            {
                t.gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
        }

        public static Mesh Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            return Build(new[] { a, b, c, d }, 0, 1, 2, 0, 2, 3);
        }

        private static Mesh Box(Vector3 min, Vector3 max)
        {
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                v[i] = new Vector3((i + 1) % 4 < 2 ? min.x : max.x, i % 4 < 2 ? min.y : max.y, i < 4 ? min.z : max.z);
            }
            return Build(v, 0, 3, 2, 0, 2, 1, 4, 5, 6, 4, 6, 7, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5, 0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2);
        }

        private static Mesh Build(Vector3[] vertices, params int[] triangles)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = new Vector2[vertices.Length];
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
