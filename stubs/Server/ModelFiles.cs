// Stands in for the shop's export tools: the .first/.second model files that Tools_ModelImporter reads, written from a scene graph, in the LZMA envelope of SevenZipHelper, and a piece's .json; asset bundles in the zip form that the engine stand-in reads.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Brateza.Melmelio.Model;
using LitJson;
using UnityEngine;

namespace ShopServer
{
    public static class ModelFiles
    {
        /// <summary>
        /// Meshes (positions, triangles), then the transform tree in pre-order: name, tag, local
        /// pose, mesh collider, renderer with its colour, light, children. An inactive node is
        /// written as exported but not rendered.
        /// </summary>
        public static byte[] WriteFirst(Transform root)
        {
            List<Mesh> meshes = Meshes(Collect(root, new List<Transform>()));
            return Pack(w =>
            {
                WriteVersion(w);
                w.Write(meshes.Count);
                for (int i = 0; i < meshes.Count; i++)
                {
                    w.Write(meshes[i].name ?? string.Empty);
                    w.Write(i);
                    MyIO.exportVector3Array(meshes[i].vertices, w);
                    MyIO.exportIntArray(meshes[i].triangles, w);
                    w.Write(meshes[i].uv.Length > 0);
                }
                WriteNode(w, root, meshes);
                w.Write(false);
            });
        }

        /// <summary>
        /// The meshes' uv, uv2, normals and tangents, the renderers' materials (main texture and
        /// colour), then for every node of the first file its name and material.
        /// </summary>
        public static byte[] WriteSecond(Transform root)
        {
            List<Transform> nodes = Collect(root, new List<Transform>());
            List<Mesh> meshes = Meshes(nodes);
            List<Material> materials = new List<Material>();
            foreach (Transform t in nodes)
            {
                Renderer r = t.GetComponent<MeshRenderer>();
                if (r != null && r.sharedMaterial != null && !materials.Contains(r.sharedMaterial))
                {
                    materials.Add(r.sharedMaterial);
                }
            }
            return Pack(w =>
            {
                WriteVersion(w);
                w.Write(meshes.Count);
                for (int i = 0; i < meshes.Count; i++)
                {
                    w.Write(i);
                    WriteChannel(w, meshes[i].uv, MyIO.exportVector2Array);
                    WriteChannel(w, meshes[i].uv2, MyIO.exportVector2Array);
                    WriteChannel(w, meshes[i].normals, MyIO.exportVector3Array);
                    WriteChannel(w, meshes[i].tangents, MyIO.exportVector4Array);
                }
                w.Write(materials.Count);
                for (int i = 0; i < materials.Count; i++)
                {
                    Material m = materials[i];
                    w.Write(m.name ?? string.Empty);
                    w.Write(i);
                    w.Write(m.shader.name);
                    w.Write(m.mainTexture != null ? 1 : 0);
                    if (m.mainTexture != null)
                    {
                        w.Write("_MainTex");
                        w.Write(m.mainTexture.name);
                        MyIO.exportVector2(m.mainTextureOffset, w);
                        MyIO.exportVector2(m.mainTextureScale, w);
                    }
                    w.Write(1);
                    w.Write("_Color");
                    MyIO.exportColor(m.color, w);
                    w.Write(0);
                    w.Write(0);
                    w.Write(0);
                }
                foreach (Transform t in nodes)
                {
                    w.Write(t.name);
                    Renderer r = t.GetComponent<MeshRenderer>();
                    w.Write(r != null && r.sharedMaterial != null);
                    if (r != null && r.sharedMaterial != null)
                    {
                        w.Write(materials.IndexOf(r.sharedMaterial));
                    }
                }
            });
        }

        /// <summary>
        /// A piece's .json: the names of its materials' main textures and its size.
        /// </summary>
        public static byte[] WriteJson(Transform root, Vector3 size)
        {
            FSFilesJsonInfo info = new FSFilesJsonInfo();
            info.TextureFileNames = root.GetComponentsInChildren<MeshRenderer>().Where(r => r.sharedMaterial.mainTexture != null)
                .Select(r => r.sharedMaterial.mainTexture.name).Distinct().ToList();
            info.StoreBoundSize(size.x, size.y, size.z);
            return Encoding.UTF8.GetBytes(JsonMapper.ToJson(info));
        }

        public static byte[] Pack(System.Action<BinaryWriter> write)
        {
            MemoryStream raw = new MemoryStream();
            write(new BinaryWriter(raw));
            return Pack(raw);
        }

        public static byte[] Pack(Stream raw)
        {
            raw.Position = 0;
            MemoryStream packed = new MemoryStream();
            SevenZipHelper.CompressFileLZMA(raw, packed);
            return packed.ToArray();
        }

        /// <summary>
        /// An asset bundle: one zip entry per asset, named as the client asks for it.
        /// </summary>
        public static byte[] Bundle(params KeyValuePair<string, byte[]>[] assets)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, byte[]> asset in assets)
                {
                    using (Stream s = archive.CreateEntry(asset.Key).Open())
                    {
                        s.Write(asset.Value, 0, asset.Value.Length);
                    }
                }
            }
            return zip.ToArray();
        }

        static void WriteVersion(BinaryWriter w)
        {
            w.Write(InteConstants.MAJOR_VERSION);
            w.Write(InteConstants.MINOR_VERSION);
            w.Write(InteConstants.BUILD_VERSION);
        }

        static void WriteChannel<T>(BinaryWriter w, T[] values, System.Action<T[], BinaryWriter> export)
        {
            w.Write(values != null && values.Length > 0);
            if (values != null && values.Length > 0)
            {
                export(values, w);
            }
        }

        static void WriteNode(BinaryWriter w, Transform t, List<Mesh> meshes)
        {
            w.Write(true);
            w.Write(!t.gameObject.activeSelf);
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            w.Write(t.name);
            w.Write(t.gameObject.tag);
            MyIO.exportVector3(t.localPosition, w);
            MyIO.exportQuat(t.localRotation, w);
            MyIO.exportVector3(t.localScale, w);
            MeshCollider collider = t.GetComponent<MeshCollider>();
            w.Write(collider != null);
            if (collider != null)
            {
                w.Write(meshes.IndexOf(collider.sharedMesh));
                w.Write(collider.convex);
            }
            MeshRenderer renderer = t.GetComponent<MeshRenderer>();
            w.Write(renderer != null);
            if (renderer != null)
            {
                w.Write(renderer.enabled);
                w.Write(renderer.receiveShadows);
                w.Write(renderer.castShadows);
                w.Write(meshes.IndexOf(t.GetComponent<MeshFilter>().sharedMesh));
                MyIO.exportColor(renderer.sharedMaterial.color, w);
            }
            Light light = t.GetComponent<Light>();
            w.Write(light != null);
            if (light != null)
            {
                MyIO.exportSingleLight(light, new string[0], w);
            }
            w.Write(t.childCount);
            foreach (Transform child in t)
            {
                WriteNode(w, child, meshes);
            }
        }

        static List<Mesh> Meshes(List<Transform> nodes)
        {
            List<Mesh> meshes = new List<Mesh>();
            foreach (Transform t in nodes)
            {
                MeshFilter filter = t.GetComponent<MeshFilter>();
                MeshCollider collider = t.GetComponent<MeshCollider>();
                foreach (Mesh m in new[] { filter != null ? filter.sharedMesh : null, collider != null ? collider.sharedMesh : null })
                {
                    if (m != null && !meshes.Contains(m))
                    {
                        meshes.Add(m);
                    }
                }
            }
            return meshes;
        }

        /// <summary>
        /// The nodes that the first file writes in full, in its order, added to nodes.
        /// </summary>
        static List<Transform> Collect(Transform t, List<Transform> nodes)
        {
            if (t.gameObject.activeSelf)
            {
                nodes.Add(t);
                foreach (Transform child in t)
                {
                    Collect(child, nodes);
                }
            }
            return nodes;
        }
    }
}
