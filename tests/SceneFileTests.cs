using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ApartmentTools;
using ApartmentTools.Lightmap;
using Brateza.Helper;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    using Assert = Xunit.Assert;

    public class SceneFileTests : IDisposable
    {
        public SceneFileTests()
        {
            RoomsPossessions.ClearAllPossessions();
        }

        public void Dispose()
        {
            RoomsPossessions.ClearAllPossessions();
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
        }

        static byte[] Pack(Action<BinaryWriter> write)
        {
            MemoryStream raw = new MemoryStream();
            write(new BinaryWriter(raw));
            return Pack(raw);
        }

        static byte[] Pack(Stream raw)
        {
            raw.Position = 0;
            MemoryStream packed = new MemoryStream();
            SevenZipHelper.CompressFileLZMA(raw, packed);
            return packed.ToArray();
        }

        /// <summary>Writes ints, floats, bools and strings as BinaryWriter does.</summary>
        static void W(BinaryWriter w, params object[] values)
        {
            foreach (object v in values)
            {
                if (v is int i) w.Write(i);
                else if (v is float f) w.Write(f);
                else if (v is bool b) w.Write(b);
                else w.Write((string)v);
            }
        }

        static SceneMeshLoaderBase Loader()
        {
            return new SceneMeshLoaderBase("arr/", "autoResult", "apt/", "fur/", "addi/", "design/", "style/", apartmentVersion: "3");
        }

        static void Paint(Transform t, string texture, Color color)
        {
            MatExportNode mat = t.gameObject.AddComponent<MatExportNode>();
            mat.texturePathDict = new Dictionary<string, string> { { "_MainTex", texture } };
            mat.colorDict = new Dictionary<string, Color> { { "_Color", color } };
            mat.floatDict = new Dictionary<string, float> { { "_Shininess", 0.3f } };
            mat.scale = new Vector2(2, 2);
        }

        /// <summary>
        /// Livingroom's wall_5 moved and hidden, an oak material on Bedroom's floor, a wallpaper on
        /// Bedroom's wall_2, the sofa turned; then the writer's bytes in the LZMA envelope.
        /// </summary>
        static byte[] ExportArrangement(Action<Apartment> change = null)
        {
            using (Apartment apt = new Apartment())
            {
                Transform wall = apt.Living.Find("Wall/wall_5");
                wall.localPosition = new Vector3(0, 0, 0.1f);
                wall.renderer.enabled = false;
                wall.GetComponent<ApartmentNode>().changedFlag = ApartmentNode.TransformChangedFlag | ApartmentNode.RendererEnableChangedFlag;
                Paint(apt.Bedroom.Find("Floor/floor"), "oak", new Color(0.2f, 0.4f, 0.6f, 1));
                Transform paper = Apartment.Node("paper", apt.Bedroom.Find("Wall/wall_2"));
                paper.localPosition = new Vector3(-0.01f, 0, 0);
                Apartment.Shape(paper, Apartment.Quad(new Vector3(8, 0, 0), new Vector3(8, 0, 4), new Vector3(8, 2, 4), new Vector3(8, 2, 0)), false);
                Paint(paper, "flower", Color.red);
                apt.Sofa.rotation = Quaternion.Euler(0, 90, 0);
                if (change != null)
                {
                    change(apt);
                }
                return Pack(Tools_Arrangement.exportArrangement(apt.Root, new Tools_Arrangement_Helper()));
            }
        }

        [Fact]
        public void ArrangementComesBackOntoAFreshScene()
        {
            byte[] packed = ExportArrangement();
            using (Apartment apt = new Apartment())
            {
                Object.DestroyImmediate(apt.Sofa.gameObject);
                SceneMeshLoaderBase loader = Loader();
                loader.ProcessArrangeFile(packed);

                Transform wall = apt.Living.Find("Wall/wall_5");
                Near(new Vector3(0, 0, 0.1f), wall.localPosition);
                Assert.False(wall.renderer.enabled);

                Renderer floor = apt.Bedroom.Find("Floor/floor").renderer, paper = apt.Bedroom.Find("Wall/wall_2/paper").renderer;
                Assert.Equal(new[] { floor, paper }, loader.useAfterTextureLoaded.Values.SelectMany(r => r));
                Material oak = loader.useAfterTextureLoaded.Keys.First();
                Assert.NotSame(oak, floor.sharedMaterial);
                Assert.Equal("Diffuse", oak.shader.name);
                Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1), oak.GetColor("_Color"));
                Assert.Equal(0.3f, oak.GetFloat("_Shininess"));
                Assert.Equal(new Vector2(2, 2), oak.mainTextureScale);
                Assert.Equal(Color.red, paper.sharedMaterial.color);
                Assert.Equal(new Vector3(-0.01f, 0, 0), paper.transform.localPosition);
                Assert.Equal(new Vector3(-1, 0, 0), paper.GetComponent<MeshFilter>().sharedMesh.normals[0]);
                Assert.Equal(2, loader.pendingToLoadTexture.Count(p => p.StartsWith("design/style/texture/") && (p.Contains("oak") || p.Contains("flower"))));

                Transform sofa = apt.Bedroom.Find("Furnitures/S1");
                Assert.Equal("B/Sofa/S1", sofa.GetComponent<FurnitureMarker>().ToString());
                Near(new Vector3(6, 0, 2), sofa.position);
                Near(new Vector3(0, 90, 0), sofa.eulerAngles);
                Assert.Equal(new[] { "B/Sofa/S1" }, loader.toLoadFurnitureNames);
                Assert.Same(apt.Bedroom, RoomsPossessions.GetPossessionTrans(sofa));
            }
        }

        [Fact]
        public void MissingNodesAndRoomlessFurnitureKeepTheArrangementAligned()
        {
            byte[] packed = ExportArrangement(apt =>
            {
                Transform lamp = Apartment.Node("L1", apt.Living.Find("Furnitures"));
                lamp.position = new Vector3(10, 0, 2);
                FurnitureMarker marker = lamp.gameObject.AddComponent<FurnitureMarker>();
                marker.brand = "B";
                marker.type = "Lamp";
            });
            using (Apartment apt = new Apartment())
            {
                Object.DestroyImmediate(apt.Sofa.gameObject);
                Object.DestroyImmediate(apt.Living.Find("Wall/wall_5").gameObject);
                SceneMeshLoaderBase loader = Loader();
                loader.ProcessArrangeFile(packed);

                Assert.Equal(new[] { "B/Lamp/L1", "B/Sofa/S1" }, loader.toLoadFurnitureNames.OrderBy(n => n));
                Assert.Empty(RoomsPossessions.GetPossessionsTransforms("B/Lamp/L1"));
                Assert.Null(GameObject.Find("L1"));
                Assert.Equal(0.3f, apt.Bedroom.Find("Floor/floor").GetComponent<MatExportNode>().floatDict["_Shininess"]);
                Near(new Vector3(6, 0, 2), apt.Bedroom.Find("Furnitures/S1").position);
            }
        }

        /// <summary>Pre-order node tree of the .first file: name (null = a node exported as not rendered), x, mesh id (floor 0 with a collider, wall 1), child count.</summary>
        static readonly (string name, float x, int mesh, int children)[] Tree =
        {
            ("ApartmentExport", 0, -1, 1), ("Apartment", 0, -1, 1), ("Rooms", 0, -1, 2), ("Livingroom", 0, -1, 2), ("Floor", 0, -1, 1), ("floor", 0, 0, 0),
            ("Wall", 0, -1, 1), ("wall_1", 0, 1, 0), ("Bedroom", 4, -1, 2), (null, 0, -1, 0), ("Floor", 0, -1, 1), ("floor", 0, 0, 0)
        };

        [Fact]
        public void ApartmentModelFilesGiveTransformsMeshesAndMaterials()
        {
            byte[] first = Pack(w =>
            {
                W(w, 1, 1, 0, 2, "floor", 0, 4, 0f, 0f, 0f, 0f, 0f, 4f, 4f, 0f, 4f, 4f, 0f, 0f, 6, 0, 1, 2, 0, 2, 3, true);
                W(w, "wall", 1, 4, 0f, 0f, 0f, 4f, 0f, 0f, 4f, 2.8f, 0f, 0f, 2.8f, 0f, 6, 0, 1, 2, 0, 2, 3, true);
                foreach (var n in Tree)
                {
                    W(w, true, n.name == null);
                    if (n.name != null)
                    {
                        W(w, n.name, "Untagged", n.x, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, n.mesh == 0);
                        if (n.mesh == 0) W(w, 0, false);
                        W(w, n.mesh >= 0);
                        if (n.mesh >= 0) W(w, true, true, true, n.mesh, 0.5f, 0.5f, 0.5f, n.mesh == 0 ? 1f : 0.5f);
                        W(w, false, n.children);
                    }
                }
                W(w, false);
            });
            Vector2[] uv = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            byte[] second = Pack(w =>
            {
                W(w, 1, 1, 0, 2, 99, true, 1, 5f, 5f, false, false, false, 0, true, 4, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 0f, false, false, false);
                W(w, 1, "oak", 7, "Diffuse", 1, "_MainTex", "oak", 0f, 0f, 2f, 2f, 1, "_Color", 0.2f, 0.4f, 0.6f, 1f, 0, 0, 0);
                foreach (var n in Tree.Where(n => n.name != null))
                {
                    W(w, n.name, n.mesh == 0);
                    if (n.mesh == 0) W(w, 7);
                }
            });

            SceneMeshLoaderBase loader = Loader();
            Transform root = loader.ProcessApartmentFirstFile((LoadInfo)first, -4097);
            try
            {
                Assert.Same(GameObject.Find("/ApartmentExport").transform, root);
                Assert.All(root.GetComponentsInChildren<Transform>(true), t => Assert.NotNull(t.GetComponent<ApartmentNode>()));
                Transform living = root.Find("Apartment/Rooms/Livingroom"), bedroom = root.Find("Apartment/Rooms/Bedroom");
                Assert.Equal(1, bedroom.childCount);
                Transform livingFloor = living.Find("Floor/floor"), bedroomFloor = bedroom.Find("Floor/floor");
                Near(new Vector3(4, 0, 0), bedroomFloor.position);
                Mesh floorMesh = livingFloor.GetComponent<MeshCollider>().sharedMesh;
                Assert.Same(floorMesh, bedroomFloor.GetComponent<MeshFilter>().sharedMesh);
                Assert.Equal(new Vector3(0, 0, 4), floorMesh.vertices[1]);
                Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), livingFloor.renderer.sharedMaterial.color);
                Assert.StartsWith("Dull_Material_with_alpha", living.Find("Wall/wall_1").renderer.sharedMaterial.name);
                Assert.Same(bedroom, RoomHelper.DetectRoom(new Ray(new Vector3(6, 1, 2), Vector3.down), "Floor"));

                loader.ProcessApartmentSecondFile(second);
                Assert.Equal(uv, floorMesh.uv);
                Assert.Empty(floorMesh.normals);
                Material oak = Assert.Single(loader.useAfterTextureLoaded.Keys);
                Assert.Equal("Diffuse", oak.shader.name);
                Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1), oak.GetColor("_Color"));
                Assert.Equal(new Vector2(2, 2), oak.GetTextureScale("_MainTex"));
                Assert.Equal(new[] { livingFloor.renderer, bedroomFloor.renderer }, loader.useAfterTextureLoaded[oak]);
                Assert.Contains(loader.pendingToLoadTexture, p => p.StartsWith("apt/texture/") && p.Contains("oak") && p.EndsWith("?v3"));
            }
            finally
            {
                Object.DestroyImmediate(root.gameObject);
            }
        }

        static byte[] Bundle(params object[] entries)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                for (int i = 0; i < entries.Length; i += 2)
                {
                    using (Stream s = archive.CreateEntry((string)entries[i]).Open())
                    {
                        s.Write((byte[])entries[i + 1]);
                    }
                }
            }
            return zip.ToArray();
        }

        [Fact]
        public void LightmapBundleSetsIndexesAndOffsetsOnTheRenderers()
        {
            using (Apartment apt = new Apartment())
            {
                Renderer floor = apt.Living.Find("Floor/floor").renderer, wall = apt.Bedroom.Find("Wall/wall_2").renderer, sofa = apt.Sofa.Find("Model/mesh").renderer;
                floor.lightmapIndex = 0;
                floor.lightmapTilingOffset = new Vector4(0.5f, 0.5f, 0, 0.25f);
                sofa.lightmapIndex = 1;
                sofa.lightmapTilingOffset = new Vector4(0.25f, 0.25f, 0.5f, 0);
                MemoryStream table = new MemoryStream();
                LightmapSerializer.WriteRooms(table, new[] { apt.Living, apt.Bedroom });
                byte[] png = new Texture2D(1, 1).EncodeToPNG();
                byte[] bundle = Bundle("rooms.bytes", Pack(table), "lm_r-0.png", png, "lm_n-0.png", png);
                floor.lightmapIndex = sofa.lightmapIndex = wall.lightmapIndex = 7;
                floor.lightmapTilingOffset = sofa.lightmapTilingOffset = Vector4.zero;

                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                ApartmentInfo info = new ApartmentInfo { Separator = "__", RoomGroups = new[] { "Bedroom__Livingroom" } };
                LightmapData[] saved = LightmapSettings.lightmaps;
                LightmapSettings.lightmaps = new[] { new LightmapData() };
                try
                {
                    SceneMeshLoaderBase.ProcessLightMap((LoadInfo)bundle, 0, rooms, info, null, true);
                    LightmapData[] maps = LightmapSettings.lightmaps;
                    Assert.Equal(2, maps.Length);
                    Assert.Equal("lm_r-0", maps[1].lightmapFar.name);
                    Assert.Equal("lm_n-0", maps[1].lightmapNear.name);
                }
                finally
                {
                    LightmapSettings.lightmaps = saved;
                }
                Assert.Equal(1, floor.lightmapIndex);
                Assert.Equal(new Vector4(0.5f, 0.5f, 0, 0.25f), floor.lightmapTilingOffset);
                Assert.Equal(2, sofa.lightmapIndex);
                Assert.Equal(new Vector4(0.25f, 0.25f, 0.5f, 0), sofa.lightmapTilingOffset);
                Assert.Equal(-1, wall.lightmapIndex);
            }
        }

        [Fact]
        public void LightmapRecordsSkipAMissingRendererAndPairMarkersByPosition()
        {
            using (Apartment apt = new Apartment())
            {
                Transform furnitures = apt.Sofa.parent, twin = Object.Instantiate(apt.Sofa.gameObject).transform;
                twin.name = "S1";
                twin.parent = furnitures;
                twin.position = new Vector3(7, 0, 3);
                Renderer floor = apt.Living.Find("Floor/floor").renderer, wall = apt.Living.Find("Wall/wall_1").renderer;
                Renderer sofa = apt.Sofa.Find("Model/mesh").renderer, other = twin.Find("Model/mesh").renderer;
                floor.lightmapIndex = 0;
                wall.lightmapIndex = 1;
                sofa.lightmapIndex = 2;
                other.lightmapIndex = 3;
                MemoryStream table = new MemoryStream();
                LightmapSerializer.WriteRooms(table, new[] { apt.Living, apt.Bedroom });
                wall.lightmapIndex = sofa.lightmapIndex = other.lightmapIndex = -1;
                Object.DestroyImmediate(floor.gameObject);
                apt.Sofa.parent = null;
                apt.Sofa.parent = furnitures;

                table.Position = 0;
                LightmapSerializer.ReadRooms(table, new[] { apt.Bedroom, apt.Living }, 0);
                Assert.Equal(new[] { 1, 2, 3 }, new[] { wall.lightmapIndex, sofa.lightmapIndex, other.lightmapIndex });
            }
        }
    }
}
