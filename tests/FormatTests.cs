/*
 * Checks the standalone format and geometry helpers, each without a scene or server: LZMA packing,
 * CSV splitting, OBJ import into Unity meshes, 2D polygon area, winding, containment and edge
 * normals, a box blur, texture-format mapping, query-string parsing and a Gaussian sampler.
 * Expected values are worked by hand from small inputs. Each assert pins one rule of a helper,
 * such as the mirrored x axis of imported meshes or which duplicate key wins.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AdvanceMath;
using ApartmentTools.Shape;
using Brateza.Extension;
using SharpNeat.Utility;
using UnityEngine;
using Xunit;

namespace Tests
{
    using Assert = Xunit.Assert;

    public class FormatTests
    {
        [Fact]
        public void LzmaPackedStreamReadsBack()
        {
            // The 15000 repeated 'x' bytes compress well while the 5000 random ones barely do. A
            // packed size under 10000 therefore shows that compression happened.
            byte[] data = new byte[20000];
            new System.Random(3).NextBytes(data.AsSpan(0, 5000));
            Array.Fill(data, (byte)'x', 5000, 15000);
            MemoryStream packed = new MemoryStream();
            SevenZipHelper.CompressFileLZMA(new MemoryStream(data), packed);
            Assert.True(packed.Length < 10000);
            // Rewinds so the reader starts at the beginning of the packed data.
            packed.Position = 0;
            using (BinaryReader reader = SevenZipHelper.streamToReader(packed))
            {
                // Asking for one byte more than was packed returns only the bytes that exist, so
                // equality also proves that nothing extra comes out.
                Assert.Equal(data, reader.ReadBytes(data.Length + 1));
            }
        }

        [Fact]
        public void CsvGridSplitsCells()
        {
            // The doubled quotes inside the quoted field unescape to single quotes, and the empty
            // third column is kept.
            string[][] grid = CSVReader.SplitCsvGrid_noSkipEmptyCol("id,name,,price\r\n1,\"Sofa \"\"Lux\"\"\",,99", new[] { ',' });
            Assert.Equal(3, grid.Length);
            Assert.Equal(new[] { "id", "name", "", "price" }, grid[0]);
            Assert.Equal(new[] { "1", "Sofa \"Lux\"", "", "99" }, grid[1]);
            // Two text lines give three entries, and the last one is null.
            Assert.Null(grid[2]);

            // This variant drops the empty cell between tabs and the blank line, so only filled
            // cells remain.
            grid = CSVReader.SplitCsvGrid("a\t\t\"b\"\r\n\n\tc\r\n");
            Assert.Equal(3, grid.Length);
            Assert.Equal(new[] { "a", "b" }, grid[0]);
            Assert.Equal(new[] { "c" }, grid[1]);
            Assert.Null(grid[2]);
        }

        [Fact]
        public void ObjGroupsBecomeMirroredMeshes()
        {
            string obj = "g default\nv 1 0 0\nv 2 0 0\nv 2 1 0\nv 1 1 0\nv 0 0 3\nvt 0.25 0.5\nvn 1 0 0\n"
                + "g quad\nf 1/1/1 2/1/1 3/1/1 4/1/1\ng tri\nf 1 3 5\n";
            // With comma decimals and dot grouping, a parser using the current culture would
            // misread 0.25. Restoring the culture in finally keeps other tests unaffected.
            CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            Mesh[] meshes;
            try
            {
                // Scale 2 doubles every coordinate.
                meshes = new OBJImporter(obj, 2f).GenerateMeshes(false);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The default group has vertices but no faces, so it makes no mesh.
            Assert.Equal(new[] { "quad", "tri" }, meshes.Select(m => m.name));
            Mesh quad = meshes[0];
            // x is negated after scaling: v 1 0 0 becomes (-2,0,0) and v 2 1 0 becomes (-4,2,0).
            Assert.Equal(new[] { new Vector3(-2, 0, 0), new Vector3(-4, 0, 0), new Vector3(-4, 2, 0), new Vector3(-2, 2, 0) }, quad.vertices);
            // The quad is fanned from its first corner into (0,1,2) and (0,2,3), each written in
            // reverse order.
            Assert.Equal(new[] { 2, 1, 0, 3, 2, 0 }, quad.triangles);
            // The u coordinate and the normal's x are mirrored too: 0.25 becomes -0.25 and (1,0,0)
            // becomes (-1,0,0).
            Assert.Equal(new Vector2(-0.25f, 0.5f), quad.uv[3]);
            Assert.Equal(new Vector3(-1, 0, 0), quad.normals[3]);
            Mesh tri = meshes[1];
            // Each group holds only the vertices its faces use, in face order. v 5 (0,0,3) scales
            // to (0,0,6).
            Assert.Equal(new[] { new Vector3(-2, 0, 0), new Vector3(-4, 2, 0), new Vector3(0, 0, 6) }, tri.vertices);
            Assert.Equal(new[] { 2, 1, 0 }, tri.triangles);
            // Faces without uv indices still get one uv per vertex.
            Assert.Equal(3, tri.uv.Length);

            // With no g line at all, the faces go into a single mesh named default.
            Mesh loose = new OBJImporter("v 1 0 0\nv 2 0 0\nv 2 1 0\nvt 0.25 0.5\nf 1/1 2/1 3/1\n", 1f).GenerateMeshes(false).Single();
            Assert.Equal("default", loose.name);
            Assert.Equal(new[] { 2, 1, 0 }, loose.triangles);
            Assert.Equal(new Vector2(-0.25f, 0.5f), loose.uv[2]);
        }

        static Vector2D[] Loop(params float[] xy)
        {
            // Reads the floats as x,y pairs, and integer division drops an odd trailing value.
            return Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2D(xy[2 * i], xy[2 * i + 1])).ToArray();
        }

        [Fact]
        public void PolygonAreaWindingAndContainment()
        {
            // A 6 by 6 square with the 4 by 4 corner above x=2, y=2 cut out, so the area is
            // 36-16=20.
            Vector2D[] lShape = Loop(0, 0, 6, 0, 6, 2, 2, 2, 2, 6, 0, 6);
            Polygon2D room = new Polygon2D(lShape);
            Assert.Equal(20f, room.GetArea(), 3);
            // The points run counter-clockwise in x-y and are reported as AntiClockwise. Reversing
            // them flips the result.
            Assert.Equal(VertexLoopDir.AntiClockwise, room.VertexLoopDirection);
            Assert.Equal(VertexLoopDir.Clockwise, new Polygon2D(lShape.Reverse().ToArray()).VertexLoopDirection);

            // A unit square inside the filled corner is contained.
            Assert.True(room.IsContain(new Polygon2D(Loop(0.5f, 0.5f, 1.5f, 0.5f, 1.5f, 1.5f, 0.5f, 1.5f))));
            // This square lies wholly in the cut-out notch, so it is neither contained nor
            // touching.
            Polygon2D inNotch = new Polygon2D(Loop(3, 3, 4, 3, 4, 4, 3, 4));
            Assert.False(room.IsContain(inNotch));
            Assert.False(room.IsIntersect(inNotch, true));
            // This square straddles the inner corner at (2,2), so it overlaps the room without
            // being contained.
            Polygon2D across = new Polygon2D(Loop(1, 1, 3, 1, 3, 3, 1, 3));
            Assert.False(room.IsContain(across));
            Assert.True(room.IsIntersect(across, false));

            // A triangle loop inside the outer one. Only the outer loop counts as bounding, and
            // the area stays 20 without the triangle's 0.5 taken off.
            Polygon2D withInner = new Polygon2D(new[] { lShape, Loop(0.5f, 0.5f, 1.5f, 0.5f, 1.5f, 1.5f) });
            Assert.Single(withInner.BoundingVerticesList);
            Assert.Equal(20f, withInner.GetArea(), 3);
        }

        [Fact]
        public void EdgeNormalsPointIntoTheRoom()
        {
            Vector2D[] square = Loop(0, 0, 4, 0, 4, 4, 0, 4);
            foreach (Vector2D[] loop in new[] { square, square.Reverse().ToArray() })
            {
                Polygon2D room = new Polygon2D(loop);
                Edge2D[] edges = room.GetBoundingEdge();
                Assert.Equal(4, edges.Length);
                foreach (Edge2D edge in edges)
                {
                    // The vector from the edge's midpoint to the centre (2,2). A dot product of 1
                    // with the normal means the normal points straight inside, for both windings.
                    Vector2 inward = new Vector2(2, 2) - (edge.StartPt + edge.EndPt) * 0.5f;
                    Assert.Equal(1f, Vector2.Dot(edge.Normal, inward.normalized), 4);
                    // Opposite flips the normal outward, so the dot product is -1.
                    Edge2D outer = new Edge2D(edge.StartPt, edge.EndPt, Edge2DNormalDirection.Opposite, room.VertexLoopDirection);
                    Assert.Equal(-1f, Vector2.Dot(outer.Normal, inward.normalized), 4);
                }
            }
        }

        [Fact]
        public void BlurAveragesNeighbours()
        {
            Texture2D source = new Texture2D(3, 3, TextureFormat.ARGB32, false);
            Color[] pixels = Enumerable.Repeat(Color.black, 9).ToArray();
            // A black 3x3 image with a white centre, so each output pixel's share of the centre
            // reveals its window size.
            pixels[4] = Color.white;
            source.SetPixels(pixels);
            source.Apply();
            // passes[0] is the input texture itself, and passes[1] is the first blurred result.
            Texture2D[] passes = ImageProcess.SetBlur(source, 1, 2);
            Assert.Same(source, passes[0]);
            // Each pixel averages its 3x3 window clipped to the image. A corner has 4 pixels
            // (1/4), an edge 6 (1/6) and the centre 9 (1/9). Alpha is 1 everywhere, so it stays 1.
            Assert.Equal(1f / 4, passes[1].GetPixel(0, 0).r, 2);
            Assert.Equal(1f / 6, passes[1].GetPixel(1, 0).g, 2);
            Assert.Equal(1f / 9, passes[1].GetPixel(1, 1).b, 2);
            Assert.Equal(1f, passes[1].GetPixel(2, 2).a, 2);
        }

        [Fact]
        public void TextureFormatsMapBothWays()
        {
            TextureFormat back;
            foreach (TextureFormat format in new[] { TextureFormat.ARGB32, TextureFormat.RGBA32 })
            {
                // Both supported formats map to the app's own enum and back unchanged.
                Assert.True(TextureFormatExchange.TryGetTextureFormat(TextureFormatExchange.GetMyTextureFormat(format), out back));
                Assert.Equal(format, back);
            }
            // An unmapped format gives UNSUPPPRTED, and that value has no way back.
            Assert.Equal(MyTextureFormat.UNSUPPPRTED, TextureFormatExchange.GetMyTextureFormat(TextureFormat.RGB24));
            Assert.False(TextureFormatExchange.TryGetTextureFormat(MyTextureFormat.UNSUPPPRTED, out back));
        }

        [Fact]
        public void ToDictParsesAQueryString()
        {
            // The pair with an empty value is dropped and the later a replaces the earlier,
            // leaving two entries.
            var dict = "a=1&b=2&c=&a=3".ToDict();
            Assert.Equal(2, dict.Count);
            Assert.Equal("3", dict["a"]);
            Assert.Equal("2", dict["b"]);
        }

        [Fact]
        public void GaussianSamplesAreStandardNormal()
        {
            // A fixed seed makes the run repeatable.
            ZigguratGaussianSampler sampler = new ZigguratGaussianSampler(11);
            double[] samples = Enumerable.Range(0, 200000).Select(i => sampler.NextSample()).ToArray();
            double mean = samples.Average();
            double spread = Math.Sqrt(samples.Select(s => (s - mean) * (s - mean)).Average());
            // With 200000 samples the standard error of the mean is about 0.0022, so ±0.01 spans
            // more than four errors.
            Assert.InRange(mean, -0.01, 0.01);
            Assert.InRange(spread, 0.99, 1.01);
            // About 0.00047 of a standard normal lies beyond ±3.5. The band leaves room for the
            // sampling spread in so thin a tail.
            Assert.InRange(samples.Count(s => Math.Abs(s) > 3.5) / 200000.0, 0.0002, 0.0008);
        }
    }
}
