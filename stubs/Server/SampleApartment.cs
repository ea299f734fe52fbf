// Stands in for the shop's backend: the sample apartment described in data/apartment.json, built as the scene graph that the client loads (rooms, doors, furniture), and its scene files written from that graph, with the client's own writers where it has them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using ApartmentTools;
using ApartmentTools.Lightmap;
using UnityEngine;

namespace ShopServer
{
    public class RoomPlan
    {
        public string Name { get; set; }

        public float[] Min { get; set; }

        public float[] Max { get; set; }

        public float[] Floor { get; set; }

        public float[] Wall { get; set; }

        public float[] InitialPosition { get; set; }

        public float InitialYaw { get; set; }

        public float[] Light { get; set; }
    }

    public class DoorPlan
    {
        public string Name { get; set; }

        public string Room { get; set; }

        public float[] Center { get; set; }

        public float Width { get; set; }
    }

    public class FurniturePlan
    {
        public string Piece { get; set; }

        public float[] Position { get; set; }

        public float Yaw { get; set; }

        public float[] Size { get; set; }

        public float[] Color { get; set; }

        public string Frame { get; set; }
    }

    public class ApartmentPlan
    {
        public string Name { get; set; }

        public float Height { get; set; }

        public float DoorHeight { get; set; }

        public List<RoomPlan> Rooms { get; set; }

        public List<DoorPlan> Doors { get; set; }

        public List<FurniturePlan> Furniture { get; set; }
    }

    public static class SampleApartment
    {
        public const float DoorDepth = 0.2f;
        public const string RoomsPath = "ApartmentExport/Apartment/Rooms";

        public static ApartmentPlan Read(string folder)
        {
            return JsonSerializer.Deserialize<ApartmentPlan>(File.ReadAllText(Path.Combine(folder, "apartment.json")));
        }

        /// <summary>
        /// ApartmentExport/Apartment/Rooms/{room}: Floor/floor, Ceiling/ceiling, Wall/wall_n (the
        /// rectangle's sides anticlockwise from its south-west corner, facing in, cut at the
        /// doors), Doorframe/{door}/slicer/boundingBox and collider (the opening), Lights,
        /// Furnitures, Initial_Position.
        /// </summary>
        public static GameObject BuildRooms(ApartmentPlan plan)
        {
            GameObject root = new GameObject("ApartmentExport");
            Transform rooms = Node("Rooms", Node("Apartment", root.transform));
            Material frame = Paint("frame", new Color(0.5f, 0.5f, 0.5f, 1f));
            foreach (RoomPlan r in plan.Rooms)
            {
                Transform room = Node(r.Name, rooms);
                Vector3 a = new Vector3(r.Min[0], 0, r.Min[1]), c = new Vector3(r.Max[0], 0, r.Max[1]);
                Vector3 b = new Vector3(c.x, 0, a.z), d = new Vector3(a.x, 0, c.z), up = Vector3.up * plan.Height;
                Material floor = Paint(r.Name + "_floor", Colour(r.Floor)), wall = Paint(r.Name + "_wall", Colour(r.Wall));
                Shape(Node("floor", Node("Floor", room)), Quad(a, d, c, b), floor, true);
                Transform ceiling = Node("ceiling", Node("Ceiling", room));
                ceiling.gameObject.tag = "Ceiling";
                Shape(ceiling, Quad(a + up, b + up, c + up, d + up), wall, true);
                Transform walls = Node("Wall", room);
                Vector3[] corners = { a, b, c, d, a };
                for (int side = 0; side < 4; side++)
                {
                    Vector3 from = corners[side], to = corners[side + 1], dir = (to - from).normalized;
                    float start = 0f, length = (to - from).magnitude;
                    foreach (DoorPlan door in plan.Doors.OrderBy(p => Vector3.Dot(Flat(p.Center) - from, dir)))
                    {
                        Vector3 offset = Flat(door.Center) - from;
                        float along = Vector3.Dot(offset, dir);
                        if ((offset - dir * along).magnitude < 1e-3f && along > 0f && along < length)
                        {
                            AddWall(walls, from + dir * start, from + dir * (along - door.Width / 2), up, wall);
                            start = along + door.Width / 2;
                        }
                    }
                    AddWall(walls, from + dir * start, to, up, wall);
                }
                Transform frames = Node("Doorframe", room);
                foreach (DoorPlan door in plan.Doors.Where(p => p.Room == r.Name))
                {
                    Transform t = Node(door.Name, frames);
                    t.position = Flat(door.Center);
                    bool alongX = Mathf.Abs(door.Center[1] - r.Min[1]) < 1e-3f || Mathf.Abs(door.Center[1] - r.Max[1]) < 1e-3f;
                    Vector3 half = alongX ? new Vector3(door.Width / 2, 0, DoorDepth / 2) : new Vector3(DoorDepth / 2, 0, door.Width / 2);
                    Mesh box = Box(-half, half + Vector3.up * plan.DoorHeight);
                    Shape(Node("boundingBox", Node("slicer", t)), box, frame, false).enabled = false;
                    Transform opening = Node("collider", t);
                    opening.gameObject.AddComponent<MeshFilter>().sharedMesh = box;
                    opening.gameObject.AddComponent<MeshCollider>().sharedMesh = box;
                }
                if (r.Light != null)
                {
                    Transform lamp = Node("light_1", Node("Lights", room));
                    lamp.position = new Vector3(r.Light[0], r.Light[1], r.Light[2]);
                    Light light = lamp.gameObject.AddComponent<Light>();
                    light.type = LightType.Point;
                    light.range = 6f;
                }
                Node("Furnitures", room);
                if (r.InitialPosition != null)
                {
                    Transform start = Node(InteConstants.INITIAL_POSITION_NODE, room);
                    start.position = new Vector3(r.InitialPosition[0], r.InitialPosition[1], r.InitialPosition[2]);
                    start.localEulerAngles = new Vector3(0, r.InitialYaw, 0);
                }
            }
            return root;
        }

        /// <summary>
        /// A piece as its bundle holds it and as it stands in a room: FurnitureMarker, Model/mesh/body
        /// (a box of the piece's size on the floor, centred) and Model/collider.
        /// </summary>
        public static GameObject BuildPiece(FurniturePlan plan)
        {
            string[] path = plan.Piece.Split('/');
            GameObject piece = new GameObject(path[2]);
            FurnitureMarker marker = piece.AddComponent<FurnitureMarker>();
            marker.brand = path[0];
            marker.type = path[1];
            marker.prefabName = path[2];
            Vector3 half = new Vector3(plan.Size[0], 0, plan.Size[2]) / 2;
            Mesh box = Box(-half, half + Vector3.up * plan.Size[1]);
            Transform model = Node(InteConstants.FURNITURE_MODEL_NODE, piece.transform);
            Material paint = Paint(path[2], Colour(plan.Color));
            paint.mainTexture = new Texture2D(4, 4) { name = path[2] };
            Shape(Node("body", Node(InteConstants.FURNITURE_MESH, model)), box, paint, false);
            Transform collider = Node(InteConstants.FURNITURE_COLLIDER, model);
            collider.gameObject.AddComponent<MeshFilter>().sharedMesh = box;
            collider.gameObject.AddComponent<MeshCollider>().sharedMesh = box;
            return piece;
        }

        /// <summary>
        /// Every file of the apartment, by its path under the server's root: apartment/{name}/
        /// (model files), arrange/{name}/ (info, both arrangements, a lightmap per room group),
        /// addi/android/ (shader, cubemap and light cookie packs), furniture/{brand}/android/{type}/ (the
        /// scene's bundles), furniture/{brand}/ (the same as the detail view's bundles),
        /// furniture/{brand}/{type}/ (model files and .json) and furniture/{brand}/texture/.
        /// </summary>
        public static Dictionary<string, byte[]> WriteFiles(ApartmentPlan plan)
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            string apartment = "apartment/" + plan.Name + "/", arrange = "arrange/" + plan.Name + "/";
            GameObject root = BuildRooms(plan);
            try
            {
                files[apartment + "roughcast.first"] = ModelFiles.WriteFirst(root.transform);
                files[apartment + "roughcast.second"] = ModelFiles.WriteSecond(root.transform);
                Transform rooms = root.transform.Find("Apartment/Rooms");
                foreach (FurniturePlan p in plan.Furniture)
                {
                    GameObject piece = BuildPiece(p);
                    FurnitureMarker marker = piece.GetComponent<FurnitureMarker>();
                    string model = "furniture/" + marker.brand + "/" + marker.type + "/" + marker.prefabName;
                    files[model + InteConstants.FIRST_FILE_EXT] = ModelFiles.WriteFirst(piece.transform);
                    files[model + InteConstants.SECOND_FILE_EXT] = ModelFiles.WriteSecond(piece.transform);
                    files[model + InteConstants.JSON_FILE_EXT] = ModelFiles.WriteJson(piece.transform, new Vector3(p.Size[0], p.Size[1], p.Size[2]));
                    files["furniture/" + marker.brand + "/texture/" + marker.prefabName + InteConstants.PNG_EXTENSION] = Png(Color.white);
                    byte[] bundle = ModelFiles.Bundle(Asset("main.prefab", Encoding.UTF8.GetBytes(PrefabJson(piece, p))));
                    files["furniture/" + marker.brand + "/android/" + marker.type + "/" + marker.prefabName + ".unity3d"] = bundle;
                    files["furniture/" + marker.brand + "/" + marker.prefabName + ".bundle"] = bundle;
                    Transform room = rooms.Cast<Transform>().First(r => r.Find("Floor/floor").GetComponent<MeshCollider>()
                        .Raycast(new Ray(new Vector3(p.Position[0], 1f, p.Position[2]), Vector3.down), out RaycastHit hit, 2f));
                    piece.transform.parent = room.Find(InteConstants.FURNITURES_NODE);
                    piece.transform.position = new Vector3(p.Position[0], p.Position[1], p.Position[2]);
                    piece.transform.eulerAngles = new Vector3(0, p.Yaw, 0);
                    if (p.Frame != null)
                    {
                        piece.AddComponent<DoorToFrameNode>().DoorFramePath = string.Format("/{0}/{1}/Doorframe/{2}", RoomsPath, plan.Doors.First(d => d.Name == p.Frame).Room, p.Frame);
                    }
                }

                RoomManager roomMgr = new RoomManager();
                roomMgr.Initialize(rooms);
                ApartmentInfo info = roomMgr.CreateApartmentInfo(plan.Name, "nordic", "standard");
                files[arrange + "info.json"] = Encoding.UTF8.GetBytes(info.ToMiniJsonString());
                byte[] arrangement = ModelFiles.Pack(Tools_Arrangement.exportArrangement(root, new Tools_Arrangement_Helper()));
                files[arrange + InteConstants.AUTO_BAKED_RESULT + ".arrange"] = arrangement;
                files[arrange + InteConstants.EXPORT_ROUGHCAST + ".arrange"] = arrangement;

                foreach (Transform[] group in roomMgr.FindAllRoomGroups())
                {
                    string name = RoomManager.FormatTransformNames(group, info.Separator);
                    Renderer[] renderers = group.SelectMany(r => r.GetComponentsInChildren<Renderer>()).ToArray();
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        renderers[i].lightmapIndex = 0;
                        renderers[i].lightmapTilingOffset = new Vector4(0.125f, 0.125f, i % 8 * 0.125f, i / 8 % 8 * 0.125f);
                    }
                    MemoryStream table = new MemoryStream();
                    LightmapSerializer.WriteRooms(table, group);
                    files[arrange + InteConstants.PLATFORM + name + InteConstants.LIGHTMAP_FILE_EXT] = ModelFiles.Bundle(Asset("rooms.bytes", ModelFiles.Pack(table)),
                        Asset(name + "_r-0.png", Png(new Color(1f, 0.95f, 0.85f))), Asset(name + "_n-0.png", Png(new Color(0.9f, 0.85f, 0.75f))));
                }
            }
            finally
            {
                Object.DestroyImmediate(root);
            }

            string addi = "addi/" + InteConstants.PLATFORM;
            files[addi + "shaders.unity3d"] = ModelFiles.Bundle(Asset(ShaderManager.SHADER_INFO_FILE + ".txt", Encoding.UTF8.GetBytes("Assets/Shaders/Apartment.shader\tApartment/Diffuse\n")),
                Asset("Assets/Shaders/Apartment.shader", Encoding.UTF8.GetBytes("Shader \"Apartment/Diffuse\" {}\n")));
            files[addi + "cubemap.unity3d"] = ModelFiles.Bundle(Asset("CubeMap1.cubemap", Png(Color.gray)), Asset("CubeMap2.cubemap", Png(Color.gray)), Asset("glass_spec.cubemap", Png(Color.white)));
            files[addi + "light_cookie.unity3d"] = ModelFiles.Bundle(Asset("Light_1.png", Png(Color.white)));
            return files;
        }

        /// <summary>
        /// The prefab entry of a bundle (the engine stand-in's JSON tree) for a piece built by
        /// BuildPiece: its nodes, meshes, and the FurnitureMarker and FurnitureFacadeInfo the
        /// client reads.
        /// </summary>
        static string PrefabJson(GameObject piece, FurniturePlan plan)
        {
            FurnitureMarker marker = piece.GetComponent<FurnitureMarker>();
            Color c = Colour(plan.Color);
            Dictionary<string, object> tree = PrefabNode(piece.transform);
            tree["components"] = new object[]
            {
                new { type = "FurnitureMarker", fields = new { marker.brand, marker.type, marker.prefabName } },
                new
                {
                    type = "FurnitureFacadeInfo",
                    fields = new
                    {
                        rendererNames = new[] { "body" },
                        shareIndexes = new[] { -1 },
                        facadeDatas = new[]
                        {
                            new
                            {
                                materialNames = marker.prefabName,
                                shaderName = "Diffuse",
                                facadeProperties = new[] { new { propName = "_Color", color = new { c.r, c.g, c.b, c.a }, type = (int)ShaderPropertyType.Color } }
                            }
                        }
                    }
                }
            };
            return JsonSerializer.Serialize(tree);
        }

        static Dictionary<string, object> PrefabNode(Transform t)
        {
            Dictionary<string, object> node = new Dictionary<string, object>();
            node["name"] = t.name;
            MeshFilter filter = t.GetComponent<MeshFilter>();
            if (filter != null)
            {
                Mesh m = filter.sharedMesh;
                node["mesh"] = new
                {
                    vertices = m.vertices.SelectMany(v => new[] { v.x, v.y, v.z }),
                    triangles = m.triangles,
                    uv = m.uv.SelectMany(v => new[] { v.x, v.y })
                };
                node["renderer"] = t.GetComponent<MeshRenderer>() != null;
                node["collider"] = t.GetComponent<MeshCollider>() != null;
            }
            if (t.childCount > 0)
            {
                node["children"] = t.Cast<Transform>().Select(PrefabNode).ToArray();
            }
            return node;
        }

        static KeyValuePair<string, byte[]> Asset(string name, byte[] data)
        {
            return new KeyValuePair<string, byte[]>(name, data);
        }

        static byte[] Png(Color color)
        {
            Texture2D texture = new Texture2D(4, 4);
            texture.SetPixels(Enumerable.Repeat(color, 16).ToArray());
            return texture.EncodeToPNG();
        }

        static void AddWall(Transform walls, Vector3 from, Vector3 to, Vector3 up, Material material)
        {
            if ((to - from).magnitude > 1e-3f)
            {
                Shape(Node("wall_" + (walls.childCount + 1), walls), Quad(from, to, to + up, from + up), material, true);
            }
        }

        static Vector3 Flat(float[] xz)
        {
            return new Vector3(xz[0], 0, xz[1]);
        }

        static Color Colour(float[] rgba)
        {
            return new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
        }

        static Material Paint(string name, Color color)
        {
            Material material = new Material(Shader.Find("Diffuse"));
            material.name = name;
            material.color = color;
            return material;
        }

        public static Transform Node(string name, Transform parent)
        {
            Transform t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = Vector3.zero;
            return t;
        }

        public static MeshRenderer Shape(Transform t, Mesh mesh, Material material, bool collider)
        {
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = t.gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            if (collider)
            {
                t.gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
            return renderer;
        }

        /// <summary>A quad a-b-c-d facing Cross(b - a, c - a), uv from (0,0) at a to (1,1) at c.</summary>
        public static Mesh Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            return Build(new[] { a, b, c, d }, 0, 1, 2, 0, 2, 3);
        }

        /// <summary>An axis-aligned box between two corners, its faces outwards.</summary>
        public static Mesh Box(Vector3 min, Vector3 max)
        {
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                v[i] = new Vector3((i + 1) % 4 < 2 ? min.x : max.x, i % 4 < 2 ? min.y : max.y, i < 4 ? min.z : max.z);
            }
            return Build(v, 0, 3, 2, 0, 2, 1, 4, 5, 6, 4, 6, 7, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5, 0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2);
        }

        static Mesh Build(Vector3[] vertices, params int[] triangles)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = vertices.Length == 4 ? new[] { Vector2.zero, new Vector2(0, 1), Vector2.one, new Vector2(1, 0) } : new Vector2[vertices.Length];
            mesh.uv2 = mesh.uv;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
