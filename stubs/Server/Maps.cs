// Stands in for the shop's backend: Unity/Wapbrowser/GetMap and the estate map (map.csv, with map.png and <building>.png as blank placeholder images).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StbImageWriteSharp;

namespace ShopServer
{
    public class AppMap
    {
        public string MapBase { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// map.csv: a header line and one row per building (x1, y1, x2, y2 in map.png's pixels, a name,
    /// the building number), the separator line, then per building a "Begin building,n" ... "End
    /// building" section with one row per house (its rectangle in n.png, a name, the house id).
    /// </summary>
    public static class Maps
    {
        const string MapRoot = "/map/";
        const string DescriptionFile = "map.csv";
        const string MainImage = "map.png";
        const string SectionSeparator = "************";
        const string BeginBuilding = "Begin building";
        const string EndBuilding = "End building";

        public static void Map(WebApplication app, ShopData data)
        {
            byte[] description = File.ReadAllBytes(Path.Combine(data.Folder, DescriptionFile));
            string version = Convert.ToHexString(SHA256.HashData(description)).Substring(0, 8);
            Dictionary<string, int[]> sizes = ImageSizes(Encoding.UTF8.GetString(description));
            app.MapGet("/Unity/Wapbrowser/GetMap", (HttpRequest request) =>
                Results.Json(JsonModel<AppMap>.Ok(new AppMap { MapBase = Program.BaseUrl(request) + MapRoot, Version = version })));
            app.MapGet(MapRoot + "{file}", (string file) => GetFile(file, description, sizes));
        }

        static IResult GetFile(string file, byte[] description, Dictionary<string, int[]> sizes)
        {
            if (file == DescriptionFile)
            {
                return Results.File(description, "text/csv");
            }
            int[] size;
            return sizes.TryGetValue(file, out size) ? Results.File(BlankPng(size[0], size[1]), "image/png") : Results.NotFound();
        }

        /// <summary>
        /// The width and height of map.png and of each building's image, by file name: as far as
        /// the rectangles of the rows of its section reach; an image without rows has none.
        /// </summary>
        static Dictionary<string, int[]> ImageSizes(string description)
        {
            Dictionary<string, int[]> sizes = new Dictionary<string, int[]>();
            string image = MainImage;
            foreach (string line in description.Split('\n').Skip(1))
            {
                string[] cells = line.Trim().Split(',');
                if (cells[0] == BeginBuilding)
                {
                    image = cells.Length > 1 ? cells[1] + ".png" : null;
                }
                else if (cells[0] == SectionSeparator || cells[0] == EndBuilding)
                {
                    image = null;
                }
                else if (image != null && cells.Length > 5)
                {
                    int[] size;
                    if (!sizes.TryGetValue(image, out size))
                    {
                        sizes[image] = size = new[] { 1, 1 };
                    }
                    size[0] = Math.Max(size[0], int.Parse(cells[2]));
                    size[1] = Math.Max(size[1], int.Parse(cells[3]));
                }
            }
            return sizes;
        }

        public static byte[] BlankPng(int width, int height)
        {
            byte[] pixels = new byte[width * height * 3];
            Array.Fill(pixels, (byte)255);
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }
}
