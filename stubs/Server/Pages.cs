// Stands in for the shop's backend: the web pages shown in the app's web view, with intedesign:// links back to the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public static class Pages
    {
        public const string HomePath = "/app/homepage/index";
        public const string ShoppingCartPath = "/app/shoppingcart/index";

        public static void Map(WebApplication app, ShopData data)
        {
            app.MapGet(HomePath, (HttpRequest request) => HomePage(request, data));
            app.MapGet(ShoppingCartPath, (HttpRequest request) => ShoppingCartPage(request, data));
        }

        static IResult HomePage(HttpRequest request, ShopData data)
        {
            string host = request.Host.Value;
            StringBuilder body = new StringBuilder();

            body.Append("<h2>Schemes</h2>\n<ul>\n");
            foreach (Scheme scheme in data.Schemes)
            {
                string link = string.Format("intedesign://{0}/Unity/Wapbrowser/Unityruntimeparam?SCENEID={1}&ARRANGESTEP={2}&KEY={3}",
                    host, Uri.EscapeDataString(scheme.SceneId), scheme.ArrangeStep, Uri.EscapeDataString(data.Site.GuestToken));
                AppendLink(body, link, scheme.SceneName);
            }
            body.Append("</ul>\n");

            body.Append("<h2>Pages</h2>\n<ul>\n");
            AppendLink(body, RedirectLink(request, ShoppingCartPath), "Shopping cart");
            AppendLink(body, RedirectLink(request, HomePath), "Home");
            AppendLink(body, string.Format("intedesign://{0}/UpdateCredential?KEY={1}", host, Uri.EscapeDataString(data.Site.GuestToken)), "Continue as guest");
            body.Append("</ul>\n");

            return Page(data.Site.Title, body.ToString());
        }

        static IResult ShoppingCartPage(HttpRequest request, ShopData data)
        {
            StringBuilder body = new StringBuilder();
            lock (data.Carts)
            {
                List<CartItem> cart = data.FindCart(data.ClientKey);
                body.Append(cart == null ? "<p>Not signed in.</p>\n" : Carts.ItemList(cart.Select(item => Carts.Line(item, data)).ToList()));
            }
            body.Append("<ul>\n");
            AppendLink(body, RedirectLink(request, HomePath), "Home");
            body.Append("</ul>\n");
            return Page(data.Site.Title + " - Shopping cart", body.ToString());
        }

        static string RedirectLink(HttpRequest request, string path)
        {
            string target = Program.BaseUrl(request) + path;
            return string.Format("intedesign://{0}/Redirect?TARGET={1}", request.Host.Value, Uri.EscapeDataString(target));
        }

        // Hrefs keep '&' bare (valid in HTML5 before "KEY=" etc.): the values are URL-escaped, so no other '&' occurs.
        static void AppendLink(StringBuilder body, string href, string text)
        {
            string attribute = href.Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
            body.AppendFormat("<li><a href=\"{0}\">{1}</a></li>\n", attribute, WebUtility.HtmlEncode(text));
        }

        internal static IResult Page(string title, string body)
        {
            string html = string.Format("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>{0}</title>\n</head>\n<body>\n<h1>{0}</h1>\n{1}</body>\n</html>\n",
                WebUtility.HtmlEncode(title), body);
            return Results.Content(html, "text/html; charset=utf-8");
        }
    }
}
