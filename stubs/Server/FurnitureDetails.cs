// Stands in for the shop's backend: the furniture detail view's requests (product attributes, add to cart, how many are in the cart), the product page and the login page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public static class FurnitureDetails
    {
        public const string ProductPath = "/App/Product/Details";
        public const string LoginPath = "/app/loginauth/login";
        const string Exist = "exist";

        public static void Map(WebApplication app, ShopData data)
        {
            app.MapPost("/Unity/Unity/GetProductAttributes", (HttpRequest request) => GetProductAttributes(request, data));
            app.MapPost("/Unity/Unity/AddToShoppingCart", (HttpRequest request) => AddToShoppingCart(request, data));
            app.MapPost("/Unity/Unity/UnityFindProIsExistCart", (HttpRequest request) => FindProIsExistCart(request, data));
            app.MapGet(ProductPath, (string productId) => ProductPage(productId, data));
            app.MapGet(LoginPath, () => Pages.Page(data.Site.Title + " - Login", "<p>Sign in with your account and password.</p>\n"));
        }

        /// <summary>
        /// The request's form; its key is the one the client holds, which the web pages go by.
        /// </summary>
        static async Task<IFormCollection> ReadForm(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            data.ClientKey = form["key"];
            return form;
        }

        static async Task<IResult> GetProductAttributes(HttpRequest request, ShopData data)
        {
            IFormCollection form = await ReadForm(request, data);
            Product product = data.FindProduct(form["ProductId"]);
            if (product == null)
            {
                return Results.Json(JsonModel<object>.Error(string.Format("no product '{0}'", form["ProductId"])));
            }
            return Results.Json(JsonModel<object>.Ok(new { product.chineseAttributes, product.attributes, product.attributeTemplates }));
        }

        static async Task<IResult> AddToShoppingCart(HttpRequest request, ShopData data)
        {
            IFormCollection form = await ReadForm(request, data);
            string productId = form["ProductId"];
            string attributeIds = form["ProductAttributeId"];
            return Carts.WithCart<object>(data, form["key"], cart =>
            {
                if (data.FindProduct(productId) == null)
                {
                    return Results.Json(JsonModel<object>.Error(string.Format("no product '{0}'", productId)));
                }
                CartItem item = cart.Find(i => i.ProductId == productId && i.AttributeIds == attributeIds);
                if (item == null)
                {
                    item = new CartItem { CartId = Guid.NewGuid().ToString("N"), ProductId = productId, AttributeIds = attributeIds };
                    cart.Add(item);
                }
                item.Quantity++;
                return Results.Json(JsonModel<object>.Ok(new { }));
            });
        }

        static async Task<IResult> FindProIsExistCart(HttpRequest request, ShopData data)
        {
            IFormCollection form = await ReadForm(request, data);
            return Carts.WithCart<int>(data, form["key"], cart =>
            {
                int count = cart.Where(i => i.AttributeIds == form["ProductAttributeId"]).Sum(i => i.Quantity);
                return Results.Json(new JsonModel<int> { IsError = false, Data = count, Message = count > 0 ? Exist : "ok" });
            });
        }

        static IResult ProductPage(string productId, ShopData data)
        {
            Product product = data.FindProduct(productId);
            if (product == null)
            {
                return Pages.Page(data.Site.Title + " - Product not found", string.Format("<p>No product {0}.</p>\n", WebUtility.HtmlEncode(productId)));
            }
            string body = string.Format("<p>{0} ({1}), {2}</p>\n<p>Price: ￥{3} (was ￥{4})</p>\n", WebUtility.HtmlEncode(product.Title),
                WebUtility.HtmlEncode(product.brand), WebUtility.HtmlEncode(product.Size), product.actualPrice, product.price);
            return Pages.Page(data.Site.Title + " - " + product.Title, body);
        }
    }
}
