// Stands in for the shop's backend: the native cart screen's requests (list, quantity, delete, save for checkout), the confirmed-order page and the product thumbnails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public class UnityShoppingCart
    {
        public string CartId { get; set; }

        public Product FurnitureData { get; set; }

        public decimal Price { get; set; }

        public int Quantity { get; set; }
    }

    public class UnityCart
    {
        public List<UnityShoppingCart> CartList { get; set; }

        public int TotalCount { get; set; }

        public decimal TotalPrice { get; set; }

        public int CartCount { get; set; }
    }

    public class UnityCartReturnResult
    {
        public int Count { get; set; }

        public int GoodsTotalCount { get; set; }

        public decimal GoodsTotalPrice { get; set; }

        public int CurrGoodsTotalCount { get; set; }

        public decimal CurrGoodsTotalPrice { get; set; }
    }

    /// <summary>
    /// Cart items saved for checkout under a verify code, as they were when saved.
    /// </summary>
    public class SavedRequest
    {
        public string Key { get; set; }

        public List<UnityShoppingCart> Items { get; set; }
    }

    public static class Carts
    {
        public const string PreviewRoot = "/preview";
        const string Success = "success";
        const string PlaceholderImage = "preview.png";

        public static void Map(WebApplication app, ShopData data)
        {
            Dictionary<string, SavedRequest> saved = new Dictionary<string, SavedRequest>();
            app.MapPost("/Unity/Unity/UnityShoppingCart", (HttpRequest request) => ShoppingCart(request, data));
            app.MapPost("/Unity/Unity/UpdateCartQuantity", (HttpRequest request) => UpdateCartQuantity(request, data));
            app.MapPost("/Unity/Unity/DeleteShoppingCart", (HttpRequest request) => DeleteShoppingCart(request, data));
            app.MapPost("/Unity/Unity/SaveUnityRequest", (HttpRequest request) => SaveUnityRequest(request, data, saved));
            app.MapGet("/Unity/Unity/UnityConfirmedOrder", (HttpRequest request) => ConfirmedOrder(request, data, saved));
            app.MapGet(PreviewRoot + "/{brand}/{type}/{prefab}_0.png", (string brand, string type, string prefab) => GetPreview(brand, type, prefab, data));
        }

        static async Task<IResult> ShoppingCart(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            int pageSize;
            int pageIndex;
            int.TryParse(form["pageSize"], out pageSize);
            int.TryParse(form["pageIndex"], out pageIndex);
            return WithCart<UnityCart>(data, form["key"], cart =>
            {
                UnityCart reply = Totals(cart.Select(item => Line(item, data)).ToList());
                if (pageSize > 0)
                {
                    reply.CartList = reply.CartList.Skip(pageIndex * pageSize).Take(pageSize).ToList();
                }
                return Results.Json(JsonModel<UnityCart>.Ok(reply));
            });
        }

        static async Task<IResult> UpdateCartQuantity(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            return WithCart<UnityCartReturnResult>(data, form["key"], cart =>
            {
                int quantity;
                CartItem item = cart.Find(i => i.CartId == form["cartId"]);
                if (item == null || !int.TryParse(form["quantity"], out quantity) || quantity < 1)
                {
                    return Results.Json(JsonModel<UnityCartReturnResult>.Error(string.Format("no cart item '{0}' for quantity '{1}'", form["cartId"], form["quantity"])));
                }
                item.Quantity = quantity;
                return Results.Json(Changed(cart, item, data));
            });
        }

        static async Task<IResult> DeleteShoppingCart(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            string[] cartIds = form["cartIds"].ToString().Split(',');
            return WithCart<UnityCartReturnResult>(data, form["key"], cart =>
            {
                cart.RemoveAll(i => cartIds.Contains(i.CartId));
                return Results.Json(Changed(cart, null, data));
            });
        }

        static async Task<IResult> SaveUnityRequest(HttpRequest request, ShopData data, Dictionary<string, SavedRequest> saved)
        {
            IFormCollection form = await Program.ReadForm(request);
            string key = form["key"];
            string[] cartIds = form["cart_id"].ToString().Split(',');
            return WithCart<string>(data, key, cart =>
            {
                List<CartItem> items = cartIds.Select(id => cart.Find(i => i.CartId == id)).ToList();
                if (items.Contains(null))
                {
                    return Results.Json(JsonModel<string>.Error(string.Format("not all of '{0}' are in the cart", form["cart_id"])));
                }
                string verifyCode = Guid.NewGuid().ToString("N");
                saved[verifyCode] = new SavedRequest { Key = key, Items = items.Select(item => Line(item, data)).ToList() };
                return Results.Json(JsonModel<string>.Ok(verifyCode));
            });
        }

        /// <summary>
        /// The reply made from the cart of the key, under the carts' lock; for a key that holds no
        /// cart, the error whose message makes the client open the login page.
        /// </summary>
        internal static IResult WithCart<T>(ShopData data, string key, Func<List<CartItem>, IResult> reply)
        {
            lock (data.Carts)
            {
                List<CartItem> cart = data.FindCart(key);
                return cart == null ? Results.Json(JsonModel<T>.Error(SimpleWebManager.FEED_BACK_NEED_LOGIN)) : reply(cart);
            }
        }

        static IResult ConfirmedOrder(HttpRequest request, ShopData data, Dictionary<string, SavedRequest> saved)
        {
            SavedRequest order;
            lock (data.Carts)
            {
                if (!saved.TryGetValue(request.Query["verifycode"].ToString(), out order) || order.Key != request.Query["key"])
                {
                    return Pages.Page(data.Site.Title + " - Order not found", "<p>No order is saved under this verify code.</p>\n");
                }
            }
            return Pages.Page(data.Site.Title + " - Confirm order", ItemList(order.Items));
        }

        /// <summary>
        /// Cart lines as a page lists them: name, brand, quantity and price, then the totals.
        /// </summary>
        internal static string ItemList(List<UnityShoppingCart> lines)
        {
            StringBuilder body = new StringBuilder();
            body.Append("<ul>\n");
            foreach (UnityShoppingCart line in lines)
            {
                body.AppendFormat("<li>{0} ({1}): {2} x ￥{3} = ￥{4}</li>\n", WebUtility.HtmlEncode(line.FurnitureData.Title),
                    WebUtility.HtmlEncode(line.FurnitureData.brand), line.Quantity, line.Price, line.Quantity * line.Price);
            }
            UnityCart totals = Totals(lines);
            body.AppendFormat("</ul>\n<p>Total: {0} items, ￥{1}</p>\n", totals.TotalCount, totals.TotalPrice);
            return body.ToString();
        }

        static IResult GetPreview(string brand, string type, string prefab, ShopData data)
        {
            if (data.FindProduct(brand, type, prefab) == null)
            {
                return Results.NotFound();
            }
            return Results.File(Path.Combine(data.Folder, PlaceholderImage), "image/png");
        }

        internal static UnityShoppingCart Line(CartItem item, ShopData data)
        {
            Product product = data.FindProduct(item.ProductId);
            return new UnityShoppingCart { CartId = item.CartId, FurnitureData = product, Price = product.actualPrice, Quantity = item.Quantity };
        }

        /// <summary>
        /// The lines with their count, how many items they hold and what these cost together.
        /// </summary>
        static UnityCart Totals(List<UnityShoppingCart> lines)
        {
            return new UnityCart { CartList = lines, TotalCount = lines.Sum(l => l.Quantity), TotalPrice = lines.Sum(l => l.Quantity * l.Price), CartCount = lines.Count };
        }

        // The totals of the whole cart after a change, and those of the changed item if there is one.
        static JsonModel<UnityCartReturnResult> Changed(List<CartItem> cart, CartItem item, ShopData data)
        {
            UnityCart whole = Totals(cart.Select(i => Line(i, data)).ToList());
            UnityCartReturnResult result = new UnityCartReturnResult { Count = whole.CartCount, GoodsTotalCount = whole.TotalCount, GoodsTotalPrice = whole.TotalPrice };
            if (item != null)
            {
                UnityShoppingCart line = whole.CartList[cart.IndexOf(item)];
                result.CurrGoodsTotalCount = line.Quantity;
                result.CurrGoodsTotalPrice = line.Quantity * line.Price;
            }
            return new JsonModel<UnityCartReturnResult> { IsError = false, Data = result, Message = Success };
        }
    }
}
