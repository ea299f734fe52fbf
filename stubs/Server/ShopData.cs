// Stands in for the shop's backend: the data files under data/ and the reply wrapper the client parses.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ShopServer
{
    public class Site
    {
        public string Title { get; set; }

        public string GuestToken { get; set; }
    }

    public class Scheme
    {
        public string SceneId { get; set; }

        public string SceneName { get; set; }

        public int ArrangeStep { get; set; }
    }

    public class Tutorial
    {
        public string Type { get; set; }

        public int PageCount { get; set; }

        public string Version { get; set; }
    }

    public class JsonModel<T>
    {
        public bool IsError { get; set; }

        public T Data { get; set; }

        public string Message { get; set; }

        public static JsonModel<T> Ok(T data)
        {
            return new JsonModel<T> { IsError = false, Data = data, Message = "ok" };
        }

        public static JsonModel<T> Error(string message)
        {
            return new JsonModel<T> { IsError = true, Data = default(T), Message = message };
        }
    }

    public class ShopData
    {
        public string Folder { get; private set; }

        public Site Site { get; private set; }

        public List<Scheme> Schemes { get; private set; }

        public List<Tutorial> Tutorials { get; private set; }

        public static ShopData Load(string folder)
        {
            ShopData data = new ShopData();
            data.Folder = folder;
            data.Site = Read<Site>(folder, "site.json");
            data.Schemes = Read<List<Scheme>>(folder, "schemes.json");
            data.Tutorials = Read<List<Tutorial>>(folder, "tutorials.json");
            return data;
        }

        public Tutorial FindTutorial(string type)
        {
            return Tutorials.Find(t => t.Type == type);
        }

        static T Read<T>(string folder, string file)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(folder, file)));
        }
    }
}
