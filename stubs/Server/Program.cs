// Stands in for the shop's backend: startup, port from the command line, data folder, unknown requests.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace ShopServer
{
    public static class Program
    {
        public const int DefaultPort = 5080;

        public static void Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Server [port]");
                Environment.Exit(2);
            }

            Build(port).Run();
        }

        public static WebApplication Build(int port)
        {
            ShopData data = ShopData.Load(Path.Combine(AppContext.BaseDirectory, "data"));

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(string.Format("http://127.0.0.1:{0}", port));
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                options.SerializerOptions.PropertyNamingPolicy = null;
                options.SerializerOptions.DictionaryKeyPolicy = null;
            });

            WebApplication app = builder.Build();
            app.Use(CollapseSlashes);
            app.UseRouting();

            Pages.Map(app, data);
            Tutorials.Map(app, data);
            Carts.Map(app, data);
            Accounts.Map(app, data);
            Maps.Map(app, data);
            SchemeLists.Map(app, data);
            Scenes.Map(app, data);
            FurnitureDetails.Map(app, data);

            app.MapFallback("{*path}", () => Results.NotFound());
            return app;
        }

        // The client joins "http://host:port/" with paths that start with '/', so "//app/..." arrives.
        static Task CollapseSlashes(HttpContext context, Func<Task> next)
        {
            string path = context.Request.Path.Value;
            if (path != null && path.Contains("//"))
            {
                StringBuilder sb = new StringBuilder(path.Length);
                foreach (char c in path)
                {
                    if (c != '/' || sb.Length == 0 || sb[sb.Length - 1] != '/')
                    {
                        sb.Append(c);
                    }
                }
                context.Request.Path = new PathString(sb.ToString());
            }
            return next();
        }

        public static string BaseUrl(HttpRequest request)
        {
            return string.Format("{0}://{1}", request.Scheme, request.Host.Value);
        }

        /// <summary>
        /// The request's form fields; none when it sends no form.
        /// </summary>
        public static async Task<IFormCollection> ReadForm(HttpRequest request)
        {
            return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
        }
    }
}
