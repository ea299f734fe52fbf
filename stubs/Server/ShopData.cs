// Stands in for the shop's backend: the data files under data/ and the reply wrapper the client parses.
using System;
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

        public string House { get; set; }

        public string Designer { get; set; }

        public string StyleName { get; set; }

        public DateTime CreateTime { get; set; }

        public string ApartmentType { get; set; }

        public string Size { get; set; }

        /// <summary>
        /// The account whose own scheme this is; null for a designer's scheme.
        /// </summary>
        public string Owner { get; set; }

        public int SceneType { get; set; }

        public int RoomType { get; set; }

        public string Apartment { get; set; }

        public int ApartmentVersion { get; set; }

        public int ArrangeVersion { get; set; }

        public string OriginalStyle { get; set; }

        public string SpecialRoom { get; set; }

        public bool HasStyleTemplate { get; set; }

        public string RequestId { get; set; }

        public int WebplayerVersion { get; set; }

        public int OrphanVersion { get; set; }

        public double TextureResizeRatio { get; set; }

        public bool DisplayFurnitureTexture { get; set; }

        public bool DisplayRoomTexture { get; set; }

        public bool IsRealtimeCubemap { get; set; }
    }

    public class Tutorial
    {
        public string Type { get; set; }

        public int PageCount { get; set; }

        public string Version { get; set; }
    }

    public class ProductAttribute
    {
        public string AttributeType { get; set; }

        public string ID { get; set; }

        public string Lable { get; set; }
    }

    /// <summary>
    /// A product of the shop, under the JSON names of the client's FurnitureData.
    /// </summary>
    public class Product
    {
        public string ID { get; set; }

        public string brand { get; set; }

        public string type { get; set; }

        public string prefabName { get; set; }

        public int Version { get; set; }

        public bool Saleable { get; set; }

        public bool Completemodel { get; set; }

        public decimal price { get; set; }

        public decimal actualPrice { get; set; }

        public string Title { get; set; }

        public string StyleName { get; set; }

        public string Size { get; set; }

        public Dictionary<string, string> chineseAttributes { get; set; }

        public Dictionary<string, List<ProductAttribute>> attributeTemplates { get; set; }

        public List<ProductAttribute> attributes { get; set; }
    }

    public class CartItem
    {
        public string CartId { get; set; }

        public string ProductId { get; set; }

        public string AttributeIds { get; set; }

        public int Quantity { get; set; }
    }

    public class ShopAccount
    {
        public string Account { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }

        public List<CartItem> Cart { get; set; }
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

        public List<Product> Products { get; private set; }

        public List<ShopAccount> Accounts { get; private set; }

        /// <summary>
        /// The shopping carts, one per key that an account or the guest holds; kept in memory.
        /// Lock on it while reading or changing a cart.
        /// </summary>
        public Dictionary<string, List<CartItem>> Carts { get; private set; }

        /// <summary>
        /// The key that the client sent last with a request of the furniture detail view, at first
        /// the guest's, whose key the pages' links hand out; the web cart page lists its cart.
        /// </summary>
        public string ClientKey { get; set; }

        public static ShopData Load(string folder)
        {
            ShopData data = new ShopData();
            data.Folder = folder;
            data.Site = Read<Site>(folder, "site.json");
            data.Schemes = Read<List<Scheme>>(folder, "schemes.json");
            data.Tutorials = Read<List<Tutorial>>(folder, "tutorials.json");
            data.Products = Read<List<Product>>(folder, "products.json");
            data.Accounts = Read<List<ShopAccount>>(folder, "accounts.json");
            data.Carts = new Dictionary<string, List<CartItem>>();
            data.Carts[data.Site.GuestToken] = new List<CartItem>();
            data.ClientKey = data.Site.GuestToken;
            foreach (ShopAccount account in data.Accounts)
            {
                data.Carts[account.Token] = new List<CartItem>(account.Cart ?? new List<CartItem>());
            }
            return data;
        }

        public Tutorial FindTutorial(string type)
        {
            return Tutorials.Find(t => t.Type == type);
        }

        public Scheme FindScheme(string sceneId)
        {
            return Schemes.Find(s => s.SceneId == sceneId);
        }

        public Product FindProduct(string id)
        {
            return Products.Find(p => p.ID == id);
        }

        public Product FindProduct(string brand, string type, string prefabName)
        {
            return Products.Find(p => string.Equals(p.brand, brand, StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.type, type, StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.prefabName, prefabName, StringComparison.OrdinalIgnoreCase));
        }

        public ShopAccount FindAccount(string account)
        {
            return Accounts.Find(a => string.Equals(a.Account, account, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The cart of a key that an account or the guest holds, else null (the caller is not logged in).
        /// </summary>
        public List<CartItem> FindCart(string key)
        {
            List<CartItem> cart;
            return key != null && Carts.TryGetValue(key, out cart) ? cart : null;
        }

        static T Read<T>(string folder, string file)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(folder, file)));
        }
    }
}
