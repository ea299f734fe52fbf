// Stand-in for a prefab inside an AssetBundle, headless: Unity's serialized prefab is not rebuilt; the entry holds a JSON tree of nodes (name, position, rotation, scale, mesh {vertices, triangles, uv} as flat number arrays, renderer, collider, components [{type, fields}], children); empty bytes give a blank placeholder.
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabReader
    {
        static readonly JsonSerializerOptions fieldOptions = new JsonSerializerOptions { IncludeFields = true };

        internal static GameObject Read(string name, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return GameObject.NewAsset(name);
            }
            using (JsonDocument doc = JsonDocument.Parse(data))
            {
                return Node(doc.RootElement, null);
            }
        }

        static GameObject Node(JsonElement node, Transform parent)
        {
            JsonElement value;
            GameObject go = GameObject.NewAsset(node.GetProperty("name").GetString());
            Transform t = go.transform;
            t.Attach(parent);
            float[] f;
            if ((f = Floats(node, "position")) != null)
            {
                t.localPosition = new Vector3(f[0], f[1], f[2]);
            }
            if ((f = Floats(node, "rotation")) != null)
            {
                t.localRotation = new Quaternion(f[0], f[1], f[2], f[3]);
            }
            if ((f = Floats(node, "scale")) != null)
            {
                t.localScale = new Vector3(f[0], f[1], f[2]);
            }
            if (node.TryGetProperty("mesh", out value))
            {
                Mesh mesh = new Mesh();
                mesh.name = go.name;
                f = Floats(value, "vertices");
                Vector3[] vertices = new Vector3[f.Length / 3];
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new Vector3(f[3 * i], f[3 * i + 1], f[3 * i + 2]);
                }
                mesh.vertices = vertices;
                mesh.triangles = JsonSerializer.Deserialize<int[]>(value.GetProperty("triangles").GetRawText());
                f = Floats(value, "uv") ?? new float[vertices.Length * 2];
                Vector2[] uv = new Vector2[vertices.Length];
                for (int i = 0; i < uv.Length; i++)
                {
                    uv[i] = new Vector2(f[2 * i], f[2 * i + 1]);
                }
                mesh.uv = uv;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                // The renderer entry is only a flag: every rendered node gets a new material with
                // the Diffuse shader, while a Unity prefab keeps the materials assigned to it.
                if (node.TryGetProperty("renderer", out value) && value.GetBoolean())
                {
                    go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                }
                if (node.TryGetProperty("collider", out value) && value.GetBoolean())
                {
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                }
            }
            if (node.TryGetProperty("components", out value))
            {
                foreach (JsonElement c in value.EnumerateArray())
                {
                    Component component = go.AddComponent(Resources.FindScript(c.GetProperty("type").GetString()));
                    foreach (JsonProperty field in c.GetProperty("fields").EnumerateObject())
                    {
                        FieldInfo info = component.GetType().GetField(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        info.SetValue(component, JsonSerializer.Deserialize(field.Value.GetRawText(), info.FieldType, fieldOptions));
                    }
                }
            }
            if (node.TryGetProperty("children", out value))
            {
                foreach (JsonElement child in value.EnumerateArray())
                {
                    Node(child, t);
                }
            }
            return go;
        }

        static float[] Floats(JsonElement node, string name)
        {
            JsonElement value;
            return node.TryGetProperty(name, out value) ? JsonSerializer.Deserialize<float[]>(value.GetRawText()) : null;
        }
    }
}
