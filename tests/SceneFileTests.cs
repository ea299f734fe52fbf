/*
 * Round-trips scene data between writers and readers. An arrangement exported from one sample
 * apartment is packed and loaded by SceneMeshLoaderBase onto a fresh apartment. Apartment model
 * files are written in two parts and read back in that order. Lightmap tables are written from one
 * set of renderers and read onto another, directly, from a bundle, or through the serializer's
 * static buffer. RoomsPossessions and several other settings are process-wide, so every test
 * restores what it changes, either in Dispose or in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ApartmentTools;
using ApartmentTools.Lightmap;
using Brateza.Helper;
using Brateza.Web;
using ShopServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor and Dispose run around each
    /// test and clear the static possession registry on both sides.
    /// </summary>
    public class SceneFileTests : IDisposable
    {
        public SceneFileTests()
        {
            // Clearing here keeps entries left over from an earlier test from satisfying the
            // possession asserts in this one.
            RoomsPossessions.ClearAllPossessions();
        }

        public void Dispose()
        {
            // Clearing again after the test means later test classes start with no possessions
            // registered here.
            RoomsPossessions.ClearAllPossessions();
        }

        static SceneMeshLoaderBase Loader()
        {
            // Each call builds a new loader with its own queues. The "design/" and "style/"
            // prefixes show up in the arrangement test's texture paths as
            // "design/style/texture/…". The "apt/" prefix and apartmentVersion "3" give the
            // model-file test's "apt/texture/…?v3".
            return new SceneMeshLoaderBase("arr/", "autoResult", "apt/", "fur/", "addi/", "design/", "style/", apartmentVersion: "3");
        }

        static void Paint(Transform t, string texture, Color color)
        {
            // Gives the node one texture, one colour, one float and a 2×2 scale. The arrangement
            // test expects _Color, _Shininess 0.3 and mainTextureScale (2,2) back on the rebuilt
            // material.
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
                // The flag combines both change bits, matching the move and the hidden renderer
                // just above. The reader test expects both the new local position and the disabled
                // renderer on wall_5.
                wall.GetComponent<ApartmentNode>().changedFlag = ApartmentNode.TransformChangedFlag | ApartmentNode.RendererEnableChangedFlag;
                Paint(apt.Bedroom.Find("Floor/floor"), "oak", new Color(0.2f, 0.4f, 0.6f, 1));
                // The wallpaper is a new child of Bedroom's wall_2, so the reader has to create
                // the node "Wall/wall_2/paper" on a scene that lacks it.
                Transform paper = SampleApartment.Node("paper", apt.Bedroom.Find("Wall/wall_2"));
                paper.localPosition = new Vector3(-0.01f, 0, 0);
                // The quad lies in the plane x = 4. After loading, its first normal is expected to
                // face −x, toward the room side the paper is offset to.
                SampleApartment.Shape(paper, SampleApartment.Quad(new Vector3(4, 0, -2), new Vector3(4, 0, 2), new Vector3(4, 2, 2), new Vector3(4, 2, -2)), new Material(Shader.Find("Diffuse")), false);
                Paint(paper, "flower", Color.red);
                // A 90° turn about y. The reader test expects eulerAngles (0, 90, 0) on the
                // recreated S1.
                apt.Sofa.rotation = Quaternion.Euler(0, 90, 0);
                // The optional hook runs after the fixed changes and before export, so a test can
                // add nodes that end up in the same file.
                if (change != null)
                {
                    change(apt);
                }
                // Packs the export into the byte form that ProcessArrangeFile reads.
                return ModelFiles.Pack(Tools_Arrangement.exportArrangement(apt.Root, new Tools_Arrangement_Helper()));
            }
        }

        [Fact]
        public void ArrangementComesBackOntoAFreshScene()
        {
            byte[] packed = ExportArrangement();
            using (Apartment apt = new Apartment())
            {
                // The sofa is destroyed on the target scene. Any S1 found afterwards must
                // therefore have been created by the loader from the arrangement record.
                Object.DestroyImmediate(apt.Sofa.gameObject);
                SceneMeshLoaderBase loader = Loader();
                loader.ProcessArrangeFile(packed);

                Transform wall = apt.Living.Find("Wall/wall_5");
                Near(new Vector3(0, 0, 0.1f), wall.localPosition);
                Assert.False(wall.renderer.enabled);

                Renderer floor = apt.Bedroom.Find("Floor/floor").renderer, paper = apt.Bedroom.Find("Wall/wall_2/paper").renderer;
                // Both renderers wait on textures, floor first and paper second, flattened from
                // the loader's material-to-renderers map.
                Assert.Equal(new[] { floor, paper }, loader.useAfterTextureLoaded.Values.SelectMany(r => r));
                Material oak = loader.useAfterTextureLoaded.Keys.First();
                // The loader builds a new material for the oak record instead of reusing the
                // floor's current shared material.
                Assert.NotSame(oak, floor.sharedMaterial);
                Assert.Equal("Diffuse", oak.shader.name);
                Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1), oak.GetColor("_Color"));
                Assert.Equal(0.3f, oak.GetFloat("_Shininess"));
                Assert.Equal(new Vector2(2, 2), oak.mainTextureScale);
                Assert.Equal(Color.red, paper.sharedMaterial.color);
                Assert.Equal(new Vector3(-0.01f, 0, 0), paper.transform.localPosition);
                Assert.Equal(new Vector3(-1, 0, 0), paper.GetComponent<MeshFilter>().sharedMesh.normals[0]);
                // Exactly two queued texture paths are built from the loader's design and style
                // prefixes, one for "oak" and one for "flower".
                Assert.Equal(2, loader.pendingToLoadTexture.Count(p => p.StartsWith("design/style/texture/") && (p.Contains("oak") || p.Contains("flower"))));

                Transform sofa = apt.Bedroom.Find("Furnitures/S1");
                // The marker's string form is brand/type/name, here "B/Sofa/S1". The same name is
                // queued in toLoadFurnitureNames below.
                Assert.Equal("B/Sofa/S1", sofa.GetComponent<FurnitureMarker>().ToString());
                Near(new Vector3(2, 0, 0), sofa.position);
                Near(new Vector3(0, 90, 0), sofa.eulerAngles);
                Assert.Equal(new[] { "B/Sofa/S1" }, loader.toLoadFurnitureNames);
                // The recreated sofa is registered as a possession of Bedroom, the room whose
                // Furnitures node it was placed under.
                Assert.Same(apt.Bedroom, RoomsPossessions.GetPossessionTrans(sofa));
            }
        }

        [Fact]
        public void MissingNodesAndRoomlessFurnitureKeepTheArrangementAligned()
        {
            byte[] packed = ExportArrangement(apt =>
            {
                // An extra lamp under Livingroom's Furnitures at (6, 0, 0), marked brand "B" and
                // type "Lamp", so the file holds a second furniture record.
                Transform lamp = SampleApartment.Node("L1", apt.Living.Find("Furnitures"));
                lamp.position = new Vector3(6, 0, 0);
                FurnitureMarker marker = lamp.gameObject.AddComponent<FurnitureMarker>();
                marker.brand = "B";
                marker.type = "Lamp";
            });
            using (Apartment apt = new Apartment())
            {
                Object.DestroyImmediate(apt.Sofa.gameObject);
                // Removing wall_5 on the target leaves its arrangement record with no node. The
                // floor and sofa asserts below show that the later records still reach their own
                // nodes.
                Object.DestroyImmediate(apt.Living.Find("Wall/wall_5").gameObject);
                SceneMeshLoaderBase loader = Loader();
                loader.ProcessArrangeFile(packed);

                // Both furniture names are queued, in any order.
                Assert.Equal(new[] { "B/Lamp/L1", "B/Sofa/S1" }, loader.toLoadFurnitureNames.OrderBy(n => n));
                // The lamp is queued but gets no possession entry and no scene object, unlike S1.
                Assert.Empty(RoomsPossessions.GetPossessionsTransforms("B/Lamp/L1"));
                Assert.Null(GameObject.Find("L1"));
                // The floor's material record comes after the missing wall_5 record in the same
                // file, and it still lands on the floor with shininess 0.3.
                Assert.Equal(0.3f, apt.Bedroom.Find("Floor/floor").GetComponent<MatExportNode>().floatDict["_Shininess"]);
                Near(new Vector3(2, 0, 0), apt.Bedroom.Find("Furnitures/S1").position);
            }
        }

        [Fact]
        public void AnErrorReplyOfTheProductInfoServiceCallsTheErrorCallback()
        {
            // The server base is global, so it is saved and then put back in finally even if an
            // assert fails.
            string previousBase = WebManager.RunTimePreference.serverPageBase;
            // The listener answers every request with an error envelope whose IsError is true and
            // whose Data is null.
            using (new DownloadManagerScope())
            using (WebTests.Listener server = new WebTests.Listener((request, body) => Encoding.UTF8.GetBytes("{\"IsError\":true,\"Data\":null,\"Message\":\"no product\"}")))
            {
                try
                {
                    WebManager.RunTimePreference.serverPageBase = server.Url.TrimEnd('/');
                    bool failed = false, got = false;
                    // The success callback sets got and the error callback sets failed. The test
                    // passes only if the wait ends and got is still false.
                    Loader().GetFurnitureDatas(new[] { "B/Sofa/S1" }, datas => got = true, () => failed = true);
                    Assert.True(Engine.RunUntil(() => failed || got));
                    Assert.False(got);
                }
                finally
                {
                    WebManager.RunTimePreference.serverPageBase = previousBase;
                }
            }
        }

        [Fact]
        public void ExportWithIntermediateNodesLeavesTheirRenderersAsTheyWere()
        {
            using (Apartment apt = new Apartment())
            {
                // Two bare renderers under Livingroom, one left enabled and one disabled below.
                // Both are checked after export.
                Renderer rug = SampleApartment.Shape(SampleApartment.Node("rug", apt.Living), new Mesh(), null, false);
                Renderer hidden = SampleApartment.Shape(SampleApartment.Node("hidden", apt.Living), new Mesh(), null, false);
                hidden.enabled = false;
                Tools_Arrangement.exportArrangementWithIntermediateNode(apt.Root, new Tools_Arrangement_Helper());
                // After the export walk, the visible renderer must still be enabled and its object
                // active, and the hidden one must still be disabled.
                Assert.True(rug.enabled && rug.gameObject.activeSelf);
                Assert.False(hidden.enabled);
            }
        }

        [Fact]
        public void ApartmentModelFilesGiveTransformsMeshesAndMaterials()
        {
            byte[] first, second;
            using (Apartment apt = new Apartment())
            {
                // The bedroom floor's material gets a name, colour, named texture and scale, so
                // the second file has something to rebuild.
                Material oak = apt.Bedroom.Find("Floor/floor").renderer.sharedMaterial;
                oak.name = "oak";
                oak.color = new Color(0.2f, 0.4f, 0.6f, 1);
                oak.mainTexture = new Texture2D(1, 1) { name = "oak" };
                oak.mainTextureScale = new Vector2(2, 2);
                // A half-transparent wall colour; after loading, that wall's material name starts
                // with "Dull_Material_with_alpha".
                apt.Living.Find("Wall/wall_1").renderer.sharedMaterial.color = new Color(1, 1, 1, 0.5f);
                // The inactive bedroom ceiling is not rebuilt by the first file
                // (bedroom.Find("Ceiling") is null below).
                apt.Bedroom.Find("Ceiling").gameObject.SetActive(false);
                // Both files are written inside the using block and read after it ends, so loading
                // starts from the bytes alone.
                first = ModelFiles.WriteFirst(apt.Root.transform);
                second = ModelFiles.WriteSecond(apt.Root.transform);
            }

            SceneMeshLoaderBase loader = Loader();
            // The returned root sits outside any using block, so the finally below destroys it.
            Transform root = loader.ProcessApartmentFirstFile((LoadInfo)first, -4097);
            try
            {
                Assert.Same(GameObject.Find("/ApartmentExport").transform, root);
                // Every rebuilt transform, inactive ones included, carries an ApartmentNode.
                Assert.All(root.GetComponentsInChildren<Transform>(true), t => Assert.NotNull(t.GetComponent<ApartmentNode>()));
                Transform living = root.Find("Apartment/Rooms/Livingroom"), bedroom = root.Find("Apartment/Rooms/Bedroom");
                Assert.Null(bedroom.Find("Ceiling"));
                Assert.Equal("Ceiling", living.Find("Ceiling/ceiling").gameObject.tag);
                Transform livingFloor = living.Find("Floor/floor"), bedroomFloor = bedroom.Find("Floor/floor");
                Mesh floorMesh = bedroomFloor.GetComponent<MeshCollider>().sharedMesh;
                // Collider and filter share one mesh object. The UVs added by the second file
                // therefore show up on the same floorMesh reference.
                Assert.Same(floorMesh, bedroomFloor.GetComponent<MeshFilter>().sharedMesh);
                Assert.Equal(new Vector3(0, 0, 2), floorMesh.vertices[1]);
                Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1), bedroomFloor.renderer.sharedMaterial.color);
                Assert.StartsWith("Dull_Material_with_alpha", living.Find("Wall/wall_1").renderer.sharedMaterial.name);
                Assert.False(living.Find("Doorframe/door_joint/slicer/boundingBox").renderer.enabled);
                // A downward ray from (2, 1, 1) hits the bedroom floor's collider, so room
                // detection works on the first file alone.
                Assert.Same(bedroom, RoomHelper.DetectRoom(new Ray(new Vector3(2, 1, 1), Vector3.down), "Floor"));

                // The second file must come after the first. It adds UVs and materials to the
                // meshes the first one built.
                loader.ProcessApartmentSecondFile(second);
                Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) }, floorMesh.uv);
                Material oak = loader.useAfterTextureLoaded.Keys.Single(m => m.name == "oak");
                Assert.Equal("Diffuse", oak.shader.name);
                Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1), oak.GetColor("_Color"));
                Assert.Equal(new Vector2(2, 2), oak.GetTextureScale("_MainTex"));
                // Only the bedroom floor's renderer waits on the oak texture.
                Assert.Equal(new[] { bedroomFloor.renderer }, loader.useAfterTextureLoaded[oak]);
                // The texture path carries the "apt/" prefix and ends in "?v3" from the loader's
                // apartment version.
                Assert.Contains(loader.pendingToLoadTexture, p => p.StartsWith("apt/texture/") && p.Contains("oak") && p.EndsWith("?v3"));
            }
            finally
            {
                Object.DestroyImmediate(root.gameObject);
            }
        }

        [Fact]
        public void LightmapBundleSetsIndexesAndOffsetsOnTheRenderers()
        {
            using (Apartment apt = new Apartment())
            {
                apt.OpenJointDoor();
                Renderer floor = apt.Living.Find("Floor/floor").renderer, wall = apt.Bedroom.Find("Wall/wall_2").renderer, sofa = apt.Sofa.Find("Model/mesh/body").renderer;
                // Floor and sofa get lightmap indexes 0 and 1 with distinct offsets. These are
                // written into the table and later read back.
                floor.lightmapIndex = 0;
                floor.lightmapTilingOffset = new Vector4(0.5f, 0.5f, 0, 0.25f);
                sofa.lightmapIndex = 1;
                sofa.lightmapTilingOffset = new Vector4(0.25f, 0.25f, 0.5f, 0);
                MemoryStream table = new MemoryStream();
                LightmapSerializer.WriteRooms(table, new[] { apt.Living, apt.Bedroom });
                byte[] png = new Texture2D(1, 1).EncodeToPNG();
                // The bundle pairs the packed table as "rooms.bytes" with far and near PNGs for
                // lightmap 0.
                byte[] bundle = ModelFiles.Bundle(new KeyValuePair<string, byte[]>("rooms.bytes", ModelFiles.Pack(table)),
                    new KeyValuePair<string, byte[]>("lm_r-0.png", png), new KeyValuePair<string, byte[]>("lm_n-0.png", png));
                // Indexes and offsets are overwritten after writing, so the values asserted at the
                // end can only come from the read.
                floor.lightmapIndex = sofa.lightmapIndex = wall.lightmapIndex = 7;
                floor.lightmapTilingOffset = sofa.lightmapTilingOffset = Vector4.zero;

                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                // RoomGroups joins both room names with Separator "__".
                ApartmentInfo info = new ApartmentInfo { Separator = "__", RoomGroups = new[] { "Bedroom__Livingroom" } };
                LightmapData[] saved = LightmapSettings.lightmaps;
                // The global lightmaps are saved and then cut to one entry, so the bundle's maps
                // are appended at index 1. Floor index 0 becomes 1 and sofa index 1 becomes 2.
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
                    // Put back even when an assert fails, since LightmapSettings is global.
                    LightmapSettings.lightmaps = saved;
                }
                Assert.Equal(1, floor.lightmapIndex);
                Assert.Equal(new Vector4(0.5f, 0.5f, 0, 0.25f), floor.lightmapTilingOffset);
                Assert.Equal(2, sofa.lightmapIndex);
                Assert.Equal(new Vector4(0.25f, 0.25f, 0.5f, 0), sofa.lightmapTilingOffset);
                // The wall had its index overwritten to 7 like the others, and the read sets it to
                // −1.
                Assert.Equal(-1, wall.lightmapIndex);
            }
        }

        [Fact]
        public void LightmapRecordsSkipAMissingRendererAndPairMarkersByPosition()
        {
            using (Apartment apt = new Apartment())
            {
                // A copy of the sofa named S1 as well, at (3, 0, 1). The two records share a name
                // and must be told apart by position.
                Transform furnitures = apt.Sofa.parent, twin = Object.Instantiate(apt.Sofa.gameObject).transform;
                twin.name = "S1";
                twin.parent = furnitures;
                twin.position = new Vector3(3, 0, 1);
                Renderer floor = apt.Living.Find("Floor/floor").renderer, wall = apt.Living.Find("Wall/wall_1").renderer;
                Renderer sofa = apt.Sofa.Find("Model/mesh/body").renderer, other = twin.Find("Model/mesh/body").renderer;
                floor.lightmapIndex = 0;
                wall.lightmapIndex = 1;
                sofa.lightmapIndex = 2;
                other.lightmapIndex = 3;
                MemoryStream table = new MemoryStream();
                LightmapSerializer.WriteRooms(table, new[] { apt.Living, apt.Bedroom });
                wall.lightmapIndex = sofa.lightmapIndex = other.lightmapIndex = -1;
                // Destroying the floor leaves the first record without a renderer. The later
                // records must not shift onto the wrong renderers.
                Object.DestroyImmediate(floor.gameObject);
                // Detaching and reattaching the sofa makes it the last child of Furnitures, so the
                // child order no longer matches the order the records were written in.
                apt.Sofa.parent = null;
                apt.Sofa.parent = furnitures;

                table.Position = 0;
                // Rooms are passed in the reverse of the write order.
                LightmapSerializer.ReadRooms(table, new[] { apt.Bedroom, apt.Living }, 0);
                Assert.Equal(new[] { 1, 2, 3 }, new[] { wall.lightmapIndex, sofa.lightmapIndex, other.lightmapIndex });
            }
        }

        [Fact]
        public void BufferedLightmapReadsAfterAClearKeepEachRecordOnItsRendererPastAPieceWithoutMesh()
        {
            using (Apartment apt = new Apartment())
            {
                Transform twin = Object.Instantiate(apt.Sofa.gameObject).transform;
                twin.name = "S1";
                twin.parent = apt.Sofa.parent;
                twin.position = new Vector3(3, 0, 1);
                Renderer wall = apt.Bedroom.Find("Wall/wall_2").renderer, other = twin.Find("Model/mesh/body").renderer;
                wall.lightmapIndex = 1;
                apt.Sofa.Find("Model/mesh/body").renderer.lightmapIndex = 2;
                other.lightmapIndex = 3;
                MemoryStream table = new MemoryStream();
                LightmapSerializer.WriteRooms(table, new[] { apt.Living, apt.Bedroom });
                // Removing the original sofa's mesh leaves its record with no renderer to take it.
                Object.DestroyImmediate(apt.Sofa.Find("Model/mesh").gameObject);

                // IsUseBuffer is static, so it is reset in finally.
                LightmapSerializer.IsUseBuffer = true;
                try
                {
                    // The buffer is cleared first. Both reads then start from the same empty
                    // buffer state.
                    LightmapSerializer.ClearBuffer();
                    // Two passes with the indexes reset each time. The second read must give the
                    // same wall and twin indexes as the first.
                    for (int read = 0; read < 2; read++)
                    {
                        wall.lightmapIndex = other.lightmapIndex = -1;
                        table.Position = 0;
                        LightmapSerializer.ReadRooms(table, new[] { apt.Living, apt.Bedroom }, 0);
                        Assert.Equal(new[] { 1, 3 }, new[] { wall.lightmapIndex, other.lightmapIndex });
                    }
                }
                finally
                {
                    LightmapSerializer.IsUseBuffer = false;
                }
            }
        }
    }
}
