/*
 * Exercises scene-bound helpers by running them inside the engine and checking concrete outputs:
 * screen capture and blur, camera fitting, pixel and convolution filters, binary array I/O, paging
 * and flow layout, URL rewriting, process and proxy utilities, command-line building, web form
 * posts, model loading and apartment wall tools. ToolTests gives each test its own temp folder and
 * a list of root GameObjects, and removes both in Dispose. Tests that change the screen size, TEMP
 * or the default proxy put them back in finally blocks. Engine.Frames and Engine.RunUntil sit
 * between an action and its checks so frame-driven work can finish. ToolSceneTests loads a whole
 * served apartment through a shared SceneFixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brateza.Helper;
using Brateza.Melmelio.Model;
using Brateza.UI.Control;
using Brateza.Web;
using Brateza.Web.Enum;
using ShopServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh folder, a fresh object
    /// list and its own download scope, and Dispose runs after each one.
    /// </summary>
    public class ToolTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so every instance gets a distinct
        /// folder name; Dispose deletes it recursively along with whatever a test wrote there.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "tt-tools-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds only parentless objects; their children are destroyed together with them.
        /// </summary>
        readonly List<GameObject> made = new List<GameObject>();
        readonly DownloadManagerScope downloads = new DownloadManagerScope();
        /// <summary>
        /// Saves the static flag so a test that changes it (the model loader test sets it false)
        /// cannot affect later tests; Dispose writes it back last.
        /// </summary>
        readonly bool pngTextures = SceneMeshLoaderBase.isPNGExt;

        public ToolTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            made.ForEach(UnityEngine.Object.DestroyImmediate);
            downloads.Dispose();
            Directory.Delete(folder, true);
            SceneMeshLoaderBase.isPNGExt = pngTextures;
        }

        /// <summary>
        /// Only objects without a parent are recorded in made, because destroying a root also
        /// destroys everything under it.
        /// </summary>
        GameObject Make(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            if (parent == null)
            {
                made.Add(go);
            }
            return go;
        }

        /// <summary>
        /// Checks all four channels, alpha included. The default tolerance of 1.5/255 allows one
        /// 8-bit step plus rounding: 0.363 stored in ARGB32 reads back as 93/255 ≈ 0.3647, which is
        /// about 0.0017 away.
        /// </summary>
        static void Near(Color expected, Color actual, float tolerance = 1.5f / 255)
        {
            Assert.True(Mathf.Abs(expected.r - actual.r) <= tolerance && Mathf.Abs(expected.g - actual.g) <= tolerance
                && Mathf.Abs(expected.b - actual.b) <= tolerance && Mathf.Abs(expected.a - actual.a) <= tolerance,
                string.Format("expected {0}, got {1}", expected, actual));
        }

        /// <summary>
        /// The height is pixels.Length / width, so the count must be a multiple of the width.
        /// SetPixels fills rows left to right from the bottom, so Image(2, p0, p1, p2, p3) puts p0
        /// at (0,0), p1 at (1,0), p2 at (0,1) and p3 at (1,1).
        /// </summary>
        static Texture2D Image(int width, params Color[] pixels)
        {
            Texture2D texture = new Texture2D(width, pixels.Length / width, TextureFormat.ARGB32, false);
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        [Fact]
        public void ScreenshotsAndTheBlurredCaptureShowTheLastCamerasClearColour()
        {
            // Saves the current size so the finally block can restore it after the test shrinks
            // the screen.
            int screenWidth = Screen.width, screenHeight = Screen.height;
            string temp = Environment.GetEnvironmentVariable("TEMP");
            Color clear = new Color(0.2f, 0.4f, 0.6f, 1f);
            try
            {
                // A 16x12 screen keeps the per-pixel checks small and fixes the expected image
                // size.
                Screen.SetResolution(16, 12, true);
                // Points TEMP at the per-test folder, so anything written under TEMP during the
                // capture is deleted in Dispose.
                Environment.SetEnvironmentVariable("TEMP", folder);
                GameObject rig = Make("CaptureRig");
                // Both cameras clear to a solid colour. The one with the higher depth renders
                // last, so its colour should fill the capture; the red of the lower camera would
                // show through if the order were reversed.
                Camera background = Make("Background", rig.transform).AddComponent<Camera>();
                background.depth = 100;
                background.backgroundColor = Color.red;
                Camera main = Make("Main", rig.transform).AddComponent<Camera>();
                main.depth = 101;
                main.backgroundColor = clear;
                main.gameObject.tag = "MainCamera";
                GameObject panel = Make("Panel", rig.transform);
                // The panel gets its own 2x2 texture so the test can check by reference that
                // turning the blur off puts that exact texture back.
                panel.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
                Texture2D original = new Texture2D(2, 2);
                panel.renderer.material.mainTexture = original;
                CaptureSceneAndBlur capture = panel.AddComponent<CaptureSceneAndBlur>();
                // The grid child is hidden while the blur is on and shown again when it is turned
                // off.
                capture.grid = Make("Grid", panel.transform);
                Engine.Frames(1);

                // Every CaptureMethod value must produce a 16x12 PNG made entirely of the last
                // camera's clear colour. Three frames pass between the call and reading the file.
                foreach (CaptureMethod method in Enum.GetValues(typeof(CaptureMethod)))
                {
                    string file = Path.Combine(folder, method + ".png");
                    capture.SaveScreenshot(method, file);
                    Engine.Frames(3);
                    // LoadImage replaces the 1x1 placeholder size with the size stored in the PNG.
                    Texture2D shot = new Texture2D(1, 1);
                    Assert.True(shot.LoadImage(File.ReadAllBytes(file)), method.ToString());
                    Assert.Equal(new[] { 16, 12 }, new[] { shot.width, shot.height });
                    Assert.All(shot.GetPixels(), c => Near(clear, c));
                }
                // The "none" directory does not exist, so the write fails; the method reports this
                // by returning false rather than throwing.
                Assert.False(CaptureSceneAndBlur.ByteArrayToFile(Path.Combine(folder, "none", "shot.png"), new byte[1]));

                // Turning the blur on swaps in a 4x3 texture, a quarter of 16x12 in each
                // direction, and hides the grid. Blurring a single flat colour still gives that
                // colour once eight frames have passed.
                capture.SetUseBlurredScreenShot(true, background, main);
                Material material = panel.renderer.material;
                Texture2D blurred = (Texture2D)material.mainTexture;
                Assert.Equal(new[] { 4, 3 }, new[] { blurred.width, blurred.height });
                Assert.False(capture.grid.activeSelf);
                Engine.Frames(8);
                Assert.All(blurred.GetPixels(), c => Near(clear, c));
                // Turning it off restores the original texture instance and reactivates the grid.
                capture.SetUseBlurredScreenShot(false);
                Assert.Same(original, material.mainTexture);
                Assert.True(capture.grid.activeSelf);
            }
            finally
            {
                Screen.SetResolution(screenWidth, screenHeight, true);
                Environment.SetEnvironmentVariable("TEMP", temp);
            }
        }

        [Fact]
        public void CameraFovFitsAWideTargetOnAWideScreen()
        {
            int screenWidth = Screen.width, screenHeight = Screen.height;
            try
            {
                // A 16:9 screen. The bench is 8 wide and 1 high, an aspect of 8, so its width is
                // what must fit.
                Screen.SetResolution(1600, 900, true);
                Camera camera = Make("FitCamera").AddComponent<Camera>();
                GameObject bench = Make("Bench");
                // The new camera sits at the origin facing +z, so the bench is 10 units straight
                // ahead.
                bench.transform.position = new Vector3(0f, 0f, 10f);
                Mesh mesh = new Mesh();
                mesh.vertices = new[] { new Vector3(-4f, -0.5f, 0f), new Vector3(4f, -0.5f, 0f), new Vector3(4f, 0.5f, 0f), new Vector3(-4f, 0.5f, 0f) };
                bench.AddComponent<MeshFilter>().sharedMesh = mesh;
                Tool_Misc.AdjustCameraFov(camera, bench.transform);
                // Every corner must project inside the 1600x900 screen, with half a pixel of slack
                // for rounding.
                foreach (Vector3 corner in mesh.vertices)
                {
                    Vector3 point = camera.WorldToScreenPoint(bench.transform.position + corner);
                    Assert.InRange(point.x, -0.5f, 1600.5f);
                    Assert.InRange(point.y, -0.5f, 900.5f);
                }
            }
            finally
            {
                Screen.SetResolution(screenWidth, screenHeight, true);
            }
        }

        [Fact]
        public void PixelFiltersComputeEachPixelFromItsColour()
        {
            Color a = new Color(0.2f, 0.4f, 0.6f, 1f);
            // Pixel layout: (0,0) is a, (1,0) is red, (0,1) is black and (1,1) is white with 0.6
            // alpha. Every filter returns a new texture, so t stays unchanged for the next call.
            Texture2D t = Image(2, a, Color.red, Color.black, new Color(1f, 1f, 1f, 0.6f));

            // Sepia: 0.299·0.2 + 0.587·0.4 + 0.114·0.6 = 0.363. That value is kept for red and
            // scaled by 0.95 for green and 0.82 for blue.
            Near(new Color(0.363f, 0.363f * 0.95f, 0.363f * 0.82f, 1f), ImageProcess.SetSepia(t).GetPixel(0, 0));
            // Greyscale uses the plain mean: (0.2+0.4+0.6)/3 = 0.4, not the weighted 0.363 that
            // sepia starts from. Black-and-white on red gives (1+0+0)/3.
            Near(new Color(0.4f, 0.4f, 0.4f, 1f), ImageProcess.SetGreyscale(t).GetPixel(0, 0));
            Near(new Color(1f / 3, 1f / 3, 1f / 3, 1f), ImageProcess.SetBlackWhite(t).GetPixel(1, 0));
            // Negative is 1 − c per channel with alpha left as it was. Rotate moves (r,g,b) to
            // (g,b,r).
            Near(new Color(0.8f, 0.6f, 0.4f, 1f), ImageProcess.SetNegative(t).GetPixel(0, 0));
            Near(new Color(0.4f, 0.6f, 0.2f, 1f), ImageProcess.SetRotateChannels(t).GetPixel(0, 0));
            Near(new Color(0f, 0.4f, 0f, 1f), ImageProcess.SetOnlyGreen(t).GetPixel(0, 0));
            // With the flag true, the integer 51 raises red by 51/256. With the flag false, 0.1 is
            // subtracted from each channel: 0.2 becomes 0.1.
            Near(new Color(0.2f + 51 / 256f, 0.4f, 0.6f, 1f), ImageProcess.SetColorize(t, 51, 0, 0, true).GetPixel(0, 0));
            Near(new Color(0.1f, 0.3f, 0.5f, 1f), ImageProcess.SetColorize(t, 0.1f, 0.1f, 0.1f, false).GetPixel(0, 0));
            // The random overload adds one amount to every channel. Black pixel (0,1) reveals it,
            // since its red equals the amount, and it must lie in 0 to 0.5. Blue of pixel a is
            // capped at 1.
            Texture2D colorized = ImageProcess.SetColorize(t, true);
            float added = colorized.GetPixel(0, 1).r;
            Assert.InRange(added, 0f, 0.5f);
            Near(new Color(0.2f + added, 0.4f + added, Mathf.Min(1f, 0.6f + added), 1f), colorized.GetPixel(0, 0));
            // Contrast 0.5 widens the gap between green and blue from 0.2 to 0.792 and pushes red
            // below zero, where it is clamped to 0.
            Near(new Color(0f, 0.0992f, 0.8912f, 1f), ImageProcess.SetContrast(t, 0.5f).GetPixel(0, 0));
            // Reducing to 64 levels puts red on 63/256, and puts green and blue (0.4 and 0.6) on
            // the same level, 127/256.
            Near(new Color(63 / 256f, 127 / 256f, 127 / 256f, 1f), ImageProcess.SetDecreaseColourDepth(t, 64).GetPixel(0, 0));
            // The byte mean of a is (51+102+153)/3 = 102. The pixel turns white at threshold 102
            // and black at 103, so reaching the threshold counts as white.
            Near(Color.white, ImageProcess.SetThreshold(t, 102).GetPixel(0, 0));
            Near(Color.black, ImageProcess.SetThreshold(t, 103).GetPixel(0, 0));
            // Brightness adds the amount and caps at 1, so blue becomes 1. With −0.5, blue drops
            // to 0.1, while red and green stop at 0.01 rather than 0.
            Near(new Color(0.7f, 0.9f, 1f, 1f), ImageProcess.SetBrightness(t, 0.5f).GetPixel(0, 0));
            Near(new Color(0.01f, 0.01f, 0.1f, 1f), ImageProcess.SetBrightness(t, -0.5f).GetPixel(0, 0));
            // A gamma of 2 on red gives sqrt(0.2) ≈ 0.447 ≈ 114/255. Green and blue, with gamma 1,
            // keep their values. The wider 2/255 tolerance allows for the root.
            Near(new Color(114 / 255f, 0.4f, 0.6f, 1f), ImageProcess.SetGamma(t, 2, 1, 1).GetPixel(0, 0), 2f / 255);
            Near(a, ImageProcess.SetNoise(t, 0f).GetPixel(0, 0));
            Color noisy = ImageProcess.SetNoise(t, 0.1f).GetPixel(0, 0);
            // Noise 0.1 may move each channel by at most about 0.1.
            Assert.All(new[] { noisy.r - a.r, noisy.g - a.g, noisy.b - a.b }, d => Assert.InRange(d, -0.105f, 0.105f));

            // With only the second flag set, (0,0) takes red from (1,0), a left-right mirror. With
            // only the first, it takes black from (0,1), a top-bottom mirror. Both flags bring the
            // (1,1) pixel to the corner.
            Near(Color.red, ImageProcess.SetFlip(t, false, true).GetPixel(0, 0));
            Near(Color.black, ImageProcess.SetFlip(t, true, false).GetPixel(0, 0));
            Near(new Color(1f, 1f, 1f, 0.6f), ImageProcess.SetFlip(t, true, true).GetPixel(0, 0));
            Near(a, ImageProcess.SetFlip(t, false, false).GetPixel(0, 0));
            // A block of 2 covers the whole 2x2 image, and every pixel becomes the colour of
            // (1,1).
            Assert.All(ImageProcess.SetPixelate(t, 2).GetPixels(), c => Near(new Color(1f, 1f, 1f, 0.6f), c));
            // The blur is confined to column 1. Pixel (1,0) becomes the mean of red and the white
            // above it in colour, with alpha 1, while column 0 keeps a.
            Texture2D blurred = ImageProcess.SetBlur(t, 2, new Rect(1, 0, 1, 2));
            Near(new Color(1f, 0.5f, 0.5f, 1f), blurred.GetPixel(1, 0));
            Near(a, blurred.GetPixel(0, 0));
        }

        [Fact]
        public void ConvolutionFiltersWeighTheWindowCentredOnThePixel()
        {
            Color c = new Color(0.2f, 0.4f, 0.6f, 1f);
            // A uniform 3x3 image lets each kernel's sum show at the centre pixel: kernels whose
            // weights are normalised return c unchanged.
            Texture2D flat = Image(3, Enumerable.Repeat(c, 9).ToArray());
            Color grey = new Color(127 / 256f, 127 / 256f, 127 / 256f, 1f);
            Near(c, ImageProcess.SetBoxBlur(flat).GetPixel(1, 1));
            // With a divisor of 18 over nine unit weights, the box blur gives half of c.
            Near(new Color(0.1f, 0.2f, 0.3f, 1f), ImageProcess.SetBoxBlur(flat, 18, 0).GetPixel(1, 1));
            Near(c, ImageProcess.SetGaussianBlur(flat, 2f).GetPixel(1, 1));
            Near(c, ImageProcess.SetSharpen(flat, 11f).GetPixel(1, 1));
            // The emboss kernels sum to zero and land on the 127/256 grey. The second variant also
            // keeps a quarter of c, since 0.05 = 0.2/4.
            Near(grey, ImageProcess.SetEmboss(flat).GetPixel(1, 1));
            Near(new Color(0.05f + 127 / 256f, 0.1f + 127 / 256f, 0.15f + 127 / 256f, 1f), ImageProcess.SetEmboss2(flat).GetPixel(1, 1));
            Near(Color.black, ImageProcess.SetEdgeDetection(flat).GetPixel(1, 1));
            // Edge detection gives zero on a flat image; the arguments 1 and 64 lift that zero to
            // 64/256 = 0.25.
            Near(new Color(0.25f, 0.25f, 0.25f, 1f), ImageProcess.SetEdgeDetection(flat, 1, 64).GetPixel(1, 1));
            // Weight 1 with divisor 9 averages the window back to c. All-zero weights give the
            // same 127/256 grey that emboss does.
            Near(c, ImageProcess.SetMatrix3(flat, 1f, 9, 0).GetPixel(1, 1));
            Near(grey, ImageProcess.SetMatrix3(flat, 0f, 1, 200).GetPixel(1, 1));
            Near(c, ImageProcess.SetNoise2(Image(2, c, Color.black)).GetPixel(0, 0));

            Color k = Color.black, w = Color.white;
            // A white middle column on black. The enhanced centre column becomes 0.25 grey, and
            // both side columns stay black.
            Texture2D stripe = ImageProcess.SetEdgeEnhance(Image(3, k, w, k, k, w, k, k, w, k));
            Near(Color.black, stripe.GetPixel(0, 1));
            Near(new Color(0.25f, 0.25f, 0.25f, 1f), stripe.GetPixel(1, 1));
            Near(Color.black, stripe.GetPixel(2, 1));
            // An identity kernel with weight 1 at the centre and no offset. The white pixel at
            // corner (2,2) must survive unchanged, so edge pixels go through the filter as well.
            Matrix3x3 identity = new Matrix3x3(3) { Offset = 0 };
            identity.matrix[1, 1] = 1;
            Near(w, ImageProcess.Convolution3(Image(3, k, k, k, k, k, k, k, k, w), identity).GetPixel(2, 2));
        }

        [Fact]
        public void MyIOArraysAndRoughBinReadBackWhatWasWritten()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            Vector2[] v2 = { new Vector2(1, 2), new Vector2(-3, 4.5f) };
            Vector3[] v3 = { new Vector3(1, 2, 3) };
            Vector4[] v4 = { new Vector4(1, 2, 3, 4), Vector4.zero };
            Color tint = new Color(0.1f, 0.2f, 0.3f, 0.4f);
            // Values are written in a fixed order and read back in that same order. Each import
            // has to consume exactly what its export wrote, or every later read is shifted.
            MyIO.exportIntArray(new[] { 3, -1, 7 }, writer);
            MyIO.exportVector2Array(v2, writer);
            MyIO.exportVector3Array(v3, writer);
            MyIO.exportVector4Array(v4, writer);
            MyIO.exportIntArray(null, writer);
            MyIO.exportVector3Array(new Vector3[0], writer);
            MyIO.exportVector2Array(null, writer);
            MyIO.exportVector4Array(null, writer);
            MyIO.exportRoughBin(tint, 64, 32, TextureFormat.RGBA32, writer);
            MyIO.exportRoughBin(tint, 8, 8, TextureFormat.RGB24, writer);
            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);
            Assert.Equal(new[] { 3, -1, 7 }, MyIO.importIntArray(reader));
            Assert.Equal(v2, MyIO.importVector2Array(reader));
            Assert.Equal(v3, MyIO.importVector3Array(reader));
            Assert.Equal(v4, MyIO.importVector4Array(reader));
            // A null int array reads back as an empty array. For the vector arrays, the flag
            // decides whether a zero-length array reads back as null (true) or empty (false).
            Assert.Empty(MyIO.importIntArray(reader));
            Assert.Null(MyIO.importVector3Array(reader, true));
            Assert.Null(MyIO.importVector2Array(reader, true));
            Assert.Empty(MyIO.importVector4Array(reader, false));
            Color color;
            int width, height;
            TextureFormat format;
            MyIO.importRoughBin(out color, out width, out height, out format, reader);
            Assert.Equal(new object[] { tint, 64, 32, TextureFormat.RGBA32 }, new object[] { color, width, height, format });
            MyIO.importRoughBin(out color, out width, out height, out format, reader);
            // The format of the RGB24 entry is not compared; only its colour and size are.
            Assert.Equal(new object[] { tint, 8, 8 }, new object[] { color, width, height });
            // The final position must equal the length, so nothing was left unread.
            Assert.Equal(stream.Length, stream.Position);

            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
            writer.Write(-1);
            writer.Write(2);
            writer.Write(5);
            stream.Position = 0;
            reader = new BinaryReader(stream);
            // A count of −1 is rejected as invalid data. The next count, 2, asks for two Vector2
            // values (16 bytes) when only the 4-byte int 5 is left.
            Assert.Throws<InvalidDataException>(() => MyIO.importIntArray(reader));
            Assert.Throws<EndOfStreamException>(() => MyIO.importVector2Array(reader));
        }

        [Fact]
        public void PageControlRequestsPagesUpToTheEnds()
        {
            GameObject go = Make("Pager");
            PageControl pager = go.AddComponent<PageControl>();
            pager.SetPageSize(2);
            // A page size of zero is rejected.
            Assert.Throws<ArgumentException>(() => pager.SetPageSize(0));
            List<int> asked = new List<int>();
            Transform shown = null;
            // The handler records each page it is asked for and replies at once with one new
            // transform, reporting three pages in all.
            pager.PageRequired += (page, size, onData) =>
            {
                asked.Add(page);
                shown = new GameObject("page" + page).transform;
                onData(new PageResult<Transform> { Datas = new[] { shown }, Count = 1, PageCount = 3 });
            };
            // Trace: Next asks for 1. The Last and First right after it ask for nothing. Two Nexts
            // ask for 2 and 3, and a third at the end asks nothing. Previous asks for 2 and Last
            // for 3, and the repeated Last asks nothing. Jump(1) asks for 1, a repeated Jump(1)
            // asks nothing, and Jump 0 and 4 are out of range. Jump(3) asks for 3, two Previous
            // calls ask for 2 and 1, and the last one stops at the first page.
            pager.Next();
            pager.Last();
            pager.First();
            pager.Next();
            pager.Next();
            pager.Next();
            pager.Previous();
            pager.Last();
            pager.Last();
            pager.Jump(1);
            pager.Jump(1);
            pager.Jump(0);
            pager.Jump(4);
            pager.Jump(3);
            pager.Previous();
            pager.Previous();
            pager.Previous();
            Assert.Equal(new[] { 1, 2, 3, 2, 3, 1, 3, 2, 1 }, asked);
            Assert.Equal(1, pager.GetPageIndex());
            // After two frames the pager holds only the most recent page's transform, reparented
            // under it, plus the separator group.
            Engine.Frames(2);
            Assert.Equal(new[] { "page1", FlowLayout.SEPARATOR_GROUP }, go.transform.Cast<Transform>().Select(t => t.name));
            Assert.Same(go.transform, shown.parent);
        }

        [Fact]
        public void FlowLayoutPlacesItemsInRowsOrColumnsOfTheSetSize()
        {
            GameObject go = Make("Flow");
            FlowLayout layout = go.AddComponent<FlowLayout>();
            // Items are children of the layout, so they are destroyed together with it.
            Transform[] items = Enumerable.Range(0, 5).Select(i => Make("item" + i, go.transform).transform).ToArray();
            items[1].gameObject.SetActive(false);
            layout.IgnoreInActive = true;
            layout.separatorPrefab = Make("Separator").transform;
            // Four active items in rows of two in a 300x200 box: each is 150 wide and each row 100
            // high. Positions are centred, so x = ±75 and y = ±50. The inactive item is skipped
            // and keeps the zero position.
            layout.SetSize(300, 200, 2, true);
            Assert.Equal(150f, layout.ItemWidth);
            Assert.Equal(new[] { new Vector3(-75, 50, 0), Vector3.zero, new Vector3(75, 50, 0), new Vector3(-75, -50, 0), new Vector3(75, -50, 0) },
                items.Select(t => t.localPosition));
            // One separator per row, centred on x = 0 at each row's height.
            Assert.Equal(new[] { new Vector3(0, 50, 0), new Vector3(0, -50, 0) },
                go.transform.Find(FlowLayout.SEPARATOR_GROUP).Cast<Transform>().Select(t => t.localPosition));

            layout.style = FlowLayout.LayoutStyle.Vertical;
            layout.Alignment = FlowLayout.FlowAlignment.Left;
            layout.IgnoreInActive = false;
            // Vertical flow, left-aligned, with inactive items now counted. Items go down a column
            // in steps of 100 from the origin, and the fourth item starts a new column at x = 100.
            layout.SetSize(300, 200, 3, true);
            Assert.Equal(new[] { Vector3.zero, new Vector3(0, -100, 0), new Vector3(0, -200, 0), new Vector3(100, 0, 0), new Vector3(100, -100, 0) },
                items.Select(t => t.localPosition));

            layout.style = FlowLayout.LayoutStyle.Horizontal;
            layout.Alignment = FlowLayout.FlowAlignment.Right;
            layout.SetSize(500, 200, 5, true);
            // Five per row in 500 wide gives steps of 100. Right alignment puts the last item at x
            // = 0 and the others at −400 to −100.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => new Vector3(100 * i - 400, 0, 0)), items.Select(t => t.localPosition));
        }

        [Fact]
        public void UtilsRewriteUrlsRunProgramsAndSetTheProxy()
        {
            string hosts = Path.Combine(folder, "localhost.txt");
            // Each rule line reads "key:from>to"; the comment and blank lines are ignored. A rule
            // changes only the base named by its key, so the arrange URL keeps its host even
            // though it is the same host as the apartment URL.
            File.WriteAllText(hosts, "# local copies\napartmentBase:www.shop.example>127.0.0.1\n\ndesignFileBase:/design/>/local/design/\n");
            string apartment = "http://www.shop.example/apartment/", furniture = "http://cdn.shop.example/", arrange = "http://www.shop.example/arrange/", design = "http://files.example/design/";
            Utils.replaceToLocalHost(hosts, ref apartment, ref furniture, ref arrange, ref design);
            Assert.Equal(new[] { "http://127.0.0.1/apartment/", "http://cdn.shop.example/", "http://www.shop.example/arrange/", "http://files.example/local/design/" },
                new[] { apartment, furniture, arrange, design });
            // When the rules file is missing, every value stays as it was.
            Utils.replaceToLocalHost(hosts + ".none", ref apartment, ref furniture, ref arrange, ref design);
            Assert.Equal("http://127.0.0.1/apartment/", apartment);

            string ranFile = Path.Combine(folder, "ran.txt");
            Utils.RunProcess("/bin/sh", string.Format("-c \"echo ran > '{0}'\"", ranFile));
            Assert.Equal("ran\n", File.ReadAllText(ranFile));
            // A non-zero exit code is logged as an error together with the program and its
            // arguments.
            Assert.Contains("error when executing: /bin/sh -c \"exit 3\"", Logged(() => Utils.RunProcess("/bin/sh", "-c \"exit 3\"")));

#pragma warning disable SYSLIB0014
            IWebProxy previous = WebRequest.DefaultWebProxy;
            // Port 0 lets the system pick a free port, and the listener gives the proxy address
            // something that answers.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            int port = ((IPEndPoint)proxy.LocalEndpoint).Port;
            try
            {
                // With the first argument false, the default proxy is set to the given host and
                // port.
                Utils.SetProxyServer(false, "127.0.0.1", port);
                Assert.Equal(new Uri(string.Format("http://127.0.0.1:{0}/", port)), ((WebProxy)WebRequest.DefaultWebProxy).Address);
                proxy.Stop();
                WebRequest.DefaultWebProxy = previous;
                // With the first argument true and nothing listening on the port, the helper logs
                // "No proxy" and leaves the default proxy as it was.
                Assert.Contains("No proxy", Logged(() => Utils.SetProxyServer(true, "127.0.0.1", port)));
                Assert.Same(previous, WebRequest.DefaultWebProxy);
            }
            finally
            {
                proxy.Stop();
                WebRequest.DefaultWebProxy = previous;
            }
#pragma warning restore SYSLIB0014
        }

        [Fact]
        public void UnityCommandLinesAndFilesOfSeveralFolders()
        {
            // The quoted program path and its arguments are wrapped in one more pair of quotes,
            // and the extra arguments follow outside them. The log and method options appear only
            // when given.
            Assert.Equal("\"\"/opt/Unity\"  -batchmode -nographics  -projectPath /p -logFile \"/l.log\"  -executeMethod Build.Run\" -x",
                GenCommand.CombineCommand("/opt/Unity", "/p", "Build.Run", " -x", logPath: "/l.log"));
            Assert.Equal("\"\"/opt/Unity\"  -batchmode -nographics  -projectPath /p\"", GenCommand.CombineCommand("/opt/Unity", "/p"));
            Assert.Equal("\"/opt/Unity\"  -batchmode -nographics  -projectPath /p -logFile \"/l.log\"  -executeMethod Build.Run -x",
                GenCommand.CommandOutToFile("/opt/Unity", "/p", "Build.Run", logPath: "/l.log", functionArgs: " -x"));
            // Here -projectPath comes first and the log path is not quoted. Echoing the command
            // through a separate process turns the double space into one, because the shell-free
            // argument split drops empty arguments.
            string command = GenCommand.GetCommand("/p", "Build.Run", "a b", logPath: "/l.log");
            Assert.Equal("-projectPath /p -batchmode -nographics  -logFile /l.log -executeMethod Build.Run a b", command);
            // The returned process is not started yet and has its standard output redirected,
            // which is why Start and ReadToEnd work here.
            Process echo = GenCommand.StartUnityProcess("/bin/echo", command);
            echo.Start();
            Assert.Equal("-projectPath /p -batchmode -nographics -logFile /l.log -executeMethod Build.Run a b\n", echo.StandardOutput.ReadToEnd());
            echo.WaitForExit();

            string a = Path.Combine(folder, "a"), b = Path.Combine(folder, "b");
            Directory.CreateDirectory(Path.Combine(a, "sub"));
            Directory.CreateDirectory(b);
            foreach (string file in new[] { "a/x.txt", "a/sub/y.txt", "a/sub/z.bin", "b/w.txt" })
            {
                File.WriteAllText(Path.Combine(folder, file), file);
            }
            Func<string[], string[]> names = files => files.Select(f => Path.GetRelativePath(folder, f)).ToArray();
            // Order matters to Assert.Equal: top-level matches from every folder come before
            // matches from subfolders, and the .bin file is excluded by the pattern.
            Assert.Equal(new[] { "a/x.txt", "b/w.txt", "a/sub/y.txt" }, names(DirectoryHelper.GetFiles(new[] { a, b }, "*.txt", SearchOption.AllDirectories)));
            Assert.Equal(new[] { "a/x.txt", "b/w.txt" }, names(DirectoryHelper.GetFiles(new[] { a, b }, "*.txt", SearchOption.TopDirectoryOnly)));
        }

        [Fact]
        public void WebManagerPostsItsFormToThePageAndCallsTheHostPage()
        {
            string previousBase = WebManager.RunTimePreference.serverPageBase;
            // The stub server returns no reply for the attributes path, so that call fails; every
            // other path gets "reply to " followed by the request body it received.
            using (WebTests.Listener server = new WebTests.Listener((request, body) =>
                request.Url.AbsolutePath.EndsWith("GetProductAttributes") ? null : Encoding.UTF8.GetBytes("reply to " + Encoding.UTF8.GetString(body))))
            {
                try
                {
                    WebManager.RunTimePreference.serverPageBase = server.Url.TrimEnd('/');
                    ServerPageInOut reply = null, failed = null;
                    WebManager.GetProductInfo("tok", "brand/sofa/Sofa01;", r => reply = r);
                    WebManager.GetProductAttributesByID("tok", "7", "Sofa01", r => failed = r);
                    Assert.True(Engine.RunUntil(() => reply != null && failed != null));
                    Assert.Equal(ServerResponse.Success, reply.ResponseType);
                    // The form body is URL-encoded, so "/" becomes %2F and ";" becomes %3B.
                    Assert.Equal("reply to key=tok&queryInfos=brand%2Fsofa%2FSofa01%3B", reply.result);
                    Assert.Equal(ServerResponse.Fail, failed.ResponseType);
                    Assert.Contains("/Unity/Unity/GetProductBasicInfo", server.Paths);
                }
                finally
                {
                    WebManager.RunTimePreference.serverPageBase = previousBase;
                }
            }
            // No server is needed for this call: it is only logged, with the apartment before the
            // scene and the true flag shown as "history".
            Assert.Contains("Application.ExternalCall Apply3DExperience(tok, apt3, scene7, history)",
                Logged(() => WebManager.Apply3DExperience("tok", "scene7", "apt3", true)));
        }

        [Fact]
        public void ModelLoaderBaseLoadsAPiecesFilesIntoObjectsWithMeshesAndMaterials()
        {
            // Builds a real piece, writes both of its files and destroys it, so the loaded object
            // is the only copy left.
            GameObject piece = SampleApartment.BuildPiece(new FurniturePlan { Piece = "B/Sofa/S1", Size = new[] { 1f, 0.5f, 0.8f }, Color = new[] { 0.5f, 0.25f, 0.75f, 1f } });
            byte[] first = ModelFiles.WriteFirst(piece.transform), second = ModelFiles.WriteSecond(piece.transform);
            UnityEngine.Object.DestroyImmediate(piece);
            SceneMeshLoaderBase.isPNGExt = false;

            // Each request path is the piece path, then the file kind, then the suffix, e.g.
            // "B/Sofa/S1" becomes "B/Sofa/S1.first?v2".
            ModelLoaderBase loader = new ModelLoaderBase(new[] { "B/Sofa/S1" }, "?v2");
            loader.PrepareFurnitureFirstFileLoader();
            Assert.Equal(new[] { "B/Sofa/S1.first?v2" }, loader.furnitureLoader);
            loader.ProcessFurnitureFirstFile((LoadInfo)first, 0);
            GameObject model = loader.LoadedGameObject[0];
            made.Add(model);
            Assert.Equal("B/Sofa/S1", model.GetComponent<FurnitureMarker>().ToString());
            Transform body = model.transform.Find("Model/mesh/body");
            Mesh mesh = body.GetComponent<MeshFilter>().sharedMesh;
            // The first file alone yields the body mesh: 1 x 0.5 x 0.8 with its base at y = 0, so
            // its centre is at y = 0.25. The collider shares that same mesh instance.
            Assert.Equal(new Bounds(new Vector3(0, 0.25f, 0), new Vector3(1, 0.5f, 0.8f)), mesh.bounds);
            Assert.Same(mesh, model.transform.Find("Model/collider").GetComponent<MeshCollider>().sharedMesh);

            loader.PrepareFurnitureSecondFileLoader();
            Assert.Equal("B/Sofa/S1.second?v2", loader.furnitureLoader[0]);
            loader.ProcessFurnitureSecondFile((LoadInfo)second, 0);
            // The second file adds normals to the same mesh, one for each of its 8 vertices.
            Assert.Equal(8, mesh.normals.Length);
            loader.PrepareTextureLoader();
            // The texture path is built from the first and last segments of the piece path.
            Assert.Equal(new[] { "B/texture/android/S1.unity3d" }, loader.pendingToLoadTextureArray);
            Texture2D fabric = new Texture2D(2, 2);
            loader.ProcessTexture((LoadInfo)ModelFiles.Bundle(new KeyValuePair<string, byte[]>("main.png", fabric.EncodeToPNG())), 0);
            // The material colour comes from the plan, and the texture from the bundle's main.png.
            Material material = body.renderer.sharedMaterial;
            Assert.Equal(new Color(0.5f, 0.25f, 0.75f, 1f), material.color);
            Assert.Equal(2, material.mainTexture.width);
        }

        /// <summary>
        /// The mesh child is turned 0° or 90°, and its box vertices are turned back by the same
        /// angle, so the world-space box always matches the collider. The mapping must therefore be
        /// the same for both angles.
        /// </summary>
        [Theory, InlineData(0f), InlineData(90f)]
        public void DoorAndWindowFramesAreMappedToTheWallTheySitIn(float meshTurn)
        {
            using (Apartment apt = new Apartment())
            {
                foreach (Transform door in new[] { apt.JointDoor, apt.MainDoor })
                {
                    Transform mesh = SampleApartment.Node("mesh", door);
                    mesh.localRotation = Quaternion.Euler(0, meshTurn, 0);
                    Bounds box = door.Find("collider").GetComponent<MeshFilter>().sharedMesh.bounds;
                    mesh.gameObject.AddComponent<MeshFilter>().sharedMesh = SampleApartment.Box(Quaternion.Euler(0, -meshTurn, 0) * box.min, Quaternion.Euler(0, -meshTurn, 0) * box.max);
                }
                Transform window = SampleApartment.Node("window_1", SampleApartment.Node("WindowFrame", apt.Bedroom));
                window.position = new Vector3(4, 0, 0);
                SampleApartment.Node("DetectPlane", window).gameObject.AddComponent<MeshFilter>().sharedMesh =
                    SampleApartment.Quad(new Vector3(-0.1f, 1, -0.5f), new Vector3(-0.1f, 1, 0.5f), new Vector3(0.1f, 1, 0.5f), new Vector3(0.1f, 1, -0.5f));
                // Each wall's parent's parent is its room, so keys print as room/wall. The joint
                // door is listed under a wall in both rooms.
                Func<Transform, string[]> frames = room => Tools_MoveNode.GetDictWall2DoorWindowFrame(room)
                    .Select(p => p.Key.parent.parent.name + "/" + p.Key.name + ": " + string.Join(", ", p.Value.Select(t => t.name))).ToArray();
                Assert.Equal(new[] { "Livingroom/wall_3: door_joint", "Livingroom/wall_1: door_main" }, frames(apt.Living));
                Assert.Equal(new[] { "Bedroom/wall_4: door_joint", "Bedroom/wall_2: window_1" }, frames(apt.Bedroom));
            }
        }

        /// <summary>
        /// Running the test at x = 0 and x = 3 must hide the same walls, so the choice cannot
        /// depend on where the apartment sits.
        /// </summary>
        [Theory, InlineData(0f), InlineData(3f)]
        public void HidingTheApartmentPartsHidesTheOuterWallAndTheWallsBetweenRooms(float apartmentX)
        {
            using (Apartment apt = new Apartment())
            {
                apt.Root.transform.position = new Vector3(apartmentX, 0, 0);
                Renderer outer = SampleApartment.Shape(SampleApartment.Node("OuterWall", apt.Living), new Mesh(), null, false);
                // Wall renderers are the direct children of the nodes named "Wall".
                Renderer[] walls = apt.Rooms.GetComponentsInChildren<Transform>().Where(t => t.parent.name == "Wall").Select(t => t.renderer).ToArray();
                Tools_HideWalls.showHideApartmentParts(false);
                Assert.False(outer.enabled);
                Assert.Equal(new[] { "Livingroom/wall_3", "Livingroom/wall_4", "Bedroom/wall_4", "Bedroom/wall_5" },
                    walls.Where(r => !r.enabled).Select(r => r.transform.parent.parent.name + "/" + r.name));
                Tools_HideWalls.showHideApartmentParts(true);
                Assert.True(outer.enabled);
                Assert.All(walls, r => Assert.True(r.enabled));
            }
        }
    }

    /// <summary>
    /// Tests in one xUnit collection share the SceneFixture instance and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection("Scene")]
    public class ToolSceneTests
    {
        readonly SceneFixture scene;

        public ToolSceneTests(SceneFixture scene)
        {
            this.scene = scene;
        }

        [Fact]
        public void SceneMeshLoaderTellsTheSimpleListenerTheApartmentsRoot()
        {
            GameObject go = new GameObject("Loader");
            try
            {
                Transform root = null;
                SceneMeshLoader loader = go.AddComponent<SceneMeshLoader>();
                loader.notifier = new SimpleSceneMeshLoaderListener { onPostProcessApartment = t => root = t };
                string server = scene.Server.BaseUrl;
                loader.apartmentFileBase = server + "apartment/sample/";
                loader.arrangeFileBase = server + "arrange/sample/";
                loader.arrangeFileName = InteConstants.AUTO_BAKED_RESULT;
                loader.addiUnityFileBase = server + "addi/";
                loader.furnitureBasePath = server + "furniture/";
                loader.designFileBase = server + "design/";
                loader.textureResizeRatio = -1f;
                // The engine's overloaded == makes a destroyed component equal null, so this waits
                // until the loader has removed itself after loading.
                Assert.True(Engine.RunUntil(() => loader == null));
                Assert.Same(GameObject.Find(InteConstants.ROOT_IN_SCENE).transform, root);
                Assert.NotNull(root.Find("Apartment/Rooms/Bedroom/Floor/floor").GetComponent<MeshCollider>());
            }
            finally
            {
                // Destroys the loader object and clears room textures from the loaded root,
                // whether or not the checks passed.
                UnityEngine.Object.DestroyImmediate(go);
                RoomTextureManager.CleanUp(GameObject.Find(InteConstants.ROOT_IN_SCENE));
            }
        }
    }
}
