// Stands in for the shop's backend: the scheme lists (Unity/Wapbrowser/GetPolyScheme, Getschemedata, GetUserSchemeData) and the schemes' preview images as blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public class SchemeApartment
    {
        public string ApartmentType { get; set; }

        public string Size { get; set; }
    }

    /// <summary>
    /// A scheme under the JSON names of the client's UnityScheme.
    /// </summary>
    public class UnityScheme
    {
        public string SceneId { get; set; }

        public string SceneName { get; set; }

        public string Designer { get; set; }

        public string StyleName { get; set; }

        public DateTime CreateTime { get; set; }

        public int ArrangeStep { get; set; }

        public SchemeApartment Apartment { get; set; }

        public string MainImgUrl { get; set; }
    }

    public class AppPageResult<T>
    {
        public List<T> Item { get; set; }

        public int PageIndex { get; set; }

        public int TotalCount { get; set; }
    }

    public static class SchemeLists
    {
        const string ImageRoot = "/scheme/";
        const string ListImageSize = "_256x256";
        static readonly Dictionary<string, int> imageSizes = new Dictionary<string, int> { { ListImageSize, 256 }, { "_600x600", 600 } };

        public static void Map(WebApplication app, ShopData data)
        {
            app.MapPost("/Unity/Wapbrowser/GetPolyScheme", (HttpRequest request) => GetPage(request, data));
            app.MapPost("/Unity/Wapbrowser/Getschemedata", (HttpRequest request) => GetPage(request, data));
            app.MapPost("/Unity/Wapbrowser/GetUserSchemeData", (HttpRequest request) => GetUserSchemes(request, data));
            app.MapGet(ImageRoot + "{file}", (string file) => GetImage(file, data));
        }

        /// <summary>
        /// The designers' schemes of the house named by keyword (of every house for an empty
        /// keyword), pageSize of them from page pageIndex (0-based).
        /// </summary>
        static async Task<IResult> GetPage(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            string keyword = form["keyword"].ToString();
            int pageSize;
            int pageIndex;
            if (!int.TryParse(form["pageSize"], out pageSize) || pageSize < 1 || !int.TryParse(form["pageIndex"], out pageIndex) || pageIndex < 0)
            {
                return Results.Json(JsonModel<AppPageResult<UnityScheme>>.Error("pageSize and pageIndex must be numbers"));
            }

            List<Scheme> schemes = data.Schemes.FindAll(s => s.Owner == null && (keyword.Length == 0 || s.House == keyword));
            AppPageResult<UnityScheme> page = new AppPageResult<UnityScheme>
            {
                Item = schemes.Skip(pageSize * pageIndex).Take(pageSize).Select(s => Reply(s, request)).ToList(),
                PageIndex = pageIndex,
                TotalCount = schemes.Count
            };
            return Results.Json(JsonModel<AppPageResult<UnityScheme>>.Ok(page));
        }

        static async Task<IResult> GetUserSchemes(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            string key = form["key"].ToString();
            ShopAccount account = data.Accounts.Find(a => a.Token == key);
            if (account == null && key != data.Site.GuestToken)
            {
                return Results.Json(JsonModel<List<UnityScheme>>.Error(SimpleWebManager.FEED_BACK_NEED_LOGIN));
            }

            List<UnityScheme> schemes = data.Schemes
                .Where(s => account != null && string.Equals(s.Owner, account.Account, StringComparison.OrdinalIgnoreCase))
                .Select(s => Reply(s, request)).ToList();
            return Results.Json(JsonModel<List<UnityScheme>>.Ok(schemes));
        }

        static UnityScheme Reply(Scheme scheme, HttpRequest request)
        {
            return new UnityScheme
            {
                SceneId = scheme.SceneId,
                SceneName = scheme.SceneName,
                Designer = scheme.Designer,
                StyleName = scheme.StyleName,
                CreateTime = scheme.CreateTime,
                ArrangeStep = scheme.ArrangeStep,
                Apartment = new SchemeApartment { ApartmentType = scheme.ApartmentType, Size = scheme.Size },
                MainImgUrl = string.Format("{0}{1}{2}{3}.png", Program.BaseUrl(request), ImageRoot, Uri.EscapeDataString(scheme.SceneId), ListImageSize)
            };
        }

        static IResult GetImage(string file, ShopData data)
        {
            foreach (KeyValuePair<string, int> size in imageSizes)
            {
                string suffix = size.Key + ".png";
                if (file.EndsWith(suffix, StringComparison.Ordinal)
                    && data.FindScheme(file.Substring(0, file.Length - suffix.Length)) != null)
                {
                    return Results.File(Maps.BlankPng(size.Value, size.Value), "image/png");
                }
            }
            return Results.NotFound();
        }
    }
}
