// Stands in for the shop's backend: the 3D scene's requests (Unity/Wapbrowser/Unityruntimeparam, Unity/Unity/GetProductBasicInfo), the sample apartment's files, and the pages that the scene's Arrange and Render buttons open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public static class Scenes
    {
        public const string ApartmentManagePath = "/app/usercenter/apartmentmanage";
        public const string LightmapRenderPath = "/app/scheme/applyLightmapRender";
        static readonly string[] fileFolders = { "apartment", "arrange", "addi", "furniture" };

        /// <summary>
        /// The apartment's files, written once per process on the first Map call's thread: they
        /// are made with engine objects, which no request thread may touch.
        /// </summary>
        static Dictionary<string, byte[]> files;

        public static void Map(WebApplication app, ShopData data)
        {
            if (files == null)
            {
                files = SampleApartment.WriteFiles(SampleApartment.Read(data.Folder));
            }
            app.MapPost("/Unity/Wapbrowser/Unityruntimeparam", (HttpRequest request) => RuntimeParam(request, data));
            app.MapPost("/Unity/Unity/GetProductBasicInfo", (HttpRequest request) => ProductBasicInfo(request, data));
            foreach (string folder in fileFolders)
            {
                app.MapGet("/" + folder + "/{**file}", (string file) =>
                {
                    byte[] bytes;
                    return files.TryGetValue(folder + "/" + file, out bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound();
                });
            }
            app.MapGet(ApartmentManagePath, (string token, string sceneID) =>
                Pages.Page(data.Site.Title + " - Apartment manage", SceneText(data, sceneID)));
            app.MapGet(LightmapRenderPath, (string token, string sceneID, string requestId) =>
                Pages.Page(data.Site.Title + " - Lightmap render", SceneText(data, sceneID) + string.Format("<p>Render request {0}</p>\n", WebUtility.HtmlEncode(requestId))));
        }

        static string SceneText(ShopData data, string sceneId)
        {
            Scheme scheme = data.FindScheme(sceneId);
            return string.Format("<p>Scene {0}: {1}</p>\n", WebUtility.HtmlEncode(sceneId), WebUtility.HtmlEncode(scheme != null ? scheme.SceneName : "unknown"));
        }

        static async Task<IResult> RuntimeParam(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            string sceneId = form["sceneId"].ToString();
            Scheme s = data.FindScheme(sceneId);
            if (s == null)
            {
                return Results.Json(JsonModel<string>.Error(string.Format("no scene '{0}'", sceneId)));
            }
            string root = Program.BaseUrl(request) + "/";
            var runtimeParams = new
            {
                Preference = new
                {
                    FurnitureBase = root + "furniture/",
                    FurniturePreviewBase = Program.BaseUrl(request) + Carts.PreviewRoot + "/",
                    AddiUnityFileBase = root + "addi/",
                    s.WebplayerVersion,
                    s.OrphanVersion,
                    s.DisplayFurnitureTexture,
                    s.DisplayRoomTexture,
                    s.IsRealtimeCubemap,
                    s.TextureResizeRatio
                },
                SceneInfo = new
                {
                    ID = s.SceneId,
                    Name = s.SceneName,
                    s.SceneType,
                    s.ArrangeStep,
                    s.RoomType,
                    ApartmentFileBase = root + "apartment/" + s.Apartment + "/",
                    s.ApartmentVersion,
                    ArrangeBasePath = root + "arrange/" + s.Apartment + "/",
                    s.ArrangeVersion,
                    DesignFileBase = root + "design/",
                    s.OriginalStyle,
                    s.SpecialRoom,
                    s.HasStyleTemplate
                },
                s.RequestId
            };
            return Results.Json(JsonModel<string>.Ok(Uri.EscapeDataString(JsonSerializer.Serialize(runtimeParams))));
        }

        static async Task<IResult> ProductBasicInfo(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            var found = form["queryInfos"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(q => q.Split('/'))
                .Where(q => q.Length == 3)
                .Select(q => data.FindProduct(q[0], q[1], q[2]))
                .Where(p => p != null)
                .Select(p => new { p.ID, p.brand, p.type, p.prefabName, p.Version, p.Saleable, p.Completemodel, p.price, p.actualPrice })
                .ToArray();
            return Results.Json(JsonModel<object>.Ok(new { Count = found.Length, PageCount = 1, Datas = found }));
        }
    }
}
