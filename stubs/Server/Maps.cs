// Stands in for the shop's backend: Unity/Wapbrowser/GetMap and the estate map (map.csv, with map.png and <building>.png as blank placeholder images).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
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
            app.MapGet("/Unity/Wapbrowser/GetMap", (HttpRequest request) => GetMap(request, data));
            app.MapGet(MapRoot + "{file}", (string file) => GetFile(file, data));
        }

        static IResult GetMap(HttpRequest request, ShopData data)
        {
            byte[] description = File.ReadAllBytes(Path.Combine(data.Folder, DescriptionFile));
            AppMap reply = new AppMap
            {
                MapBase = Program.BaseUrl(request) + MapRoot,
                Version = Convert.ToHexString(SHA256.HashData(description)).Substring(0, 8)
            };
            return Results.Json(JsonModel<AppMap>.Ok(reply));
        }

        static IResult GetFile(string file, ShopData data)
        {
            string path = Path.Combine(data.Folder, DescriptionFile);
            if (file == DescriptionFile)
            {
                return Results.File(path, "text/csv");
            }
            if (!file.EndsWith(".png", StringComparison.Ordinal))
            {
                return Results.NotFound();
            }
            string building = file == MainImage ? null : file.Substring(0, file.Length - ".png".Length);
            List<string[]> rows = Rows(File.ReadAllText(path), building);
            if (rows.Count == 0)
            {
                return Results.NotFound();
            }
            int width = 1;
            int height = 1;
            foreach (string[] row in rows)
            {
                width = Math.Max(width, int.Parse(row[2]));
                height = Math.Max(height, int.Parse(row[3]));
            }
            return Results.File(BlankPng(width, height), "image/png");
        }

        /// <summary>
        /// The rows of the main section (building null) or of that building's section.
        /// </summary>
        static List<string[]> Rows(string description, string building)
        {
            int split = description.IndexOf(SectionSeparator, StringComparison.Ordinal);
            string section = building == null ? description.Substring(0, split) : description.Substring(split + SectionSeparator.Length);
            string[] lines = section.Split('\n');
            List<string[]> rows = new List<string[]>();
            bool inside = building == null;
            for (int i = building == null ? 1 : 0; i < lines.Length; i++)
            {
                string[] cells = lines[i].Trim().Split(',');
                if (cells[0] == BeginBuilding)
                {
                    inside = cells.Length > 1 && cells[1] == building;
                }
                else if (cells[0] == EndBuilding)
                {
                    inside = false;
                }
                else if (inside && cells.Length > 5)
                {
                    rows.Add(cells);
                }
            }
            return rows;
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
