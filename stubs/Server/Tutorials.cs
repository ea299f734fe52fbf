// Stands in for the shop's backend: Unity/Wapbrowser/GetAppTutorial and the tutorial page images.
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public class AppTutorial
    {
        public int PageCount { get; set; }

        public string TutorialBase { get; set; }

        public string Version { get; set; }
    }

    public static class Tutorials
    {
        const string ImageRoot = "/tutorial";
        const string PlaceholderImage = "tutorial.jpg";

        public static void Map(WebApplication app, ShopData data)
        {
            app.MapPost("/Unity/Wapbrowser/GetAppTutorial", (HttpRequest request) => GetAppTutorial(request, data));
            app.MapGet(ImageRoot + "/{type}/{page:int}.jpg", (string type, int page) => GetImage(type, page, data));
        }

        static async Task<IResult> GetAppTutorial(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            string type = form["type"].ToString();

            Tutorial tutorial = data.FindTutorial(type);
            if (tutorial == null)
            {
                return Results.Json(JsonModel<AppTutorial>.Error(string.Format("no tutorial of type '{0}'", type)));
            }

            AppTutorial reply = new AppTutorial
            {
                PageCount = tutorial.PageCount,
                TutorialBase = string.Format("{0}{1}/{2}", Program.BaseUrl(request), ImageRoot, tutorial.Type),
                Version = tutorial.Version
            };
            return Results.Json(JsonModel<AppTutorial>.Ok(reply));
        }

        static IResult GetImage(string type, int page, ShopData data)
        {
            Tutorial tutorial = data.FindTutorial(type);
            if (tutorial == null || page < 0 || page >= tutorial.PageCount)
            {
                return Results.NotFound();
            }
            return Results.File(Path.Combine(data.Folder, PlaceholderImage), "image/jpeg");
        }
    }
}
