// Stands in for the shop's backend: sign-in (a plain stand-in: the accounts of data/accounts.json and those registered since get their token), register codes and registration, kept in memory.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public class KeyMsg
    {
        public string key { get; set; }

        public string msg { get; set; }
    }

    public class LoginReply
    {
        public string key { get; set; }
    }

    public static class Accounts
    {
        public static void Map(WebApplication app, ShopData data)
        {
            Dictionary<string, string> codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            app.MapPost("/Base/LoginAuth/Login", (HttpRequest request) => Login(request, data));
            app.MapPost("/Customer/BaseCustomer/SendRegisterEmail", (HttpRequest request) => SendRegisterCode(request, "email", codes));
            app.MapPost("/Customer/BaseCustomer/SendRegisterPhone", (HttpRequest request) => SendRegisterCode(request, "phone", codes));
            app.MapPost("/Customer/BaseCustomer/Register", (HttpRequest request) => Register(request, data, codes));
        }

        static async Task<IResult> Login(HttpRequest request, ShopData data)
        {
            IFormCollection form = await Program.ReadForm(request);
            ShopAccount account;
            lock (data.Accounts)
            {
                account = data.FindAccount(form["mynamelogin"].ToString().Trim());
            }
            if (account == null)
            {
                return Fail("mynamelogin", "账号不存在");
            }
            if (account.Password != form["passwordlogin"].ToString())
            {
                return Fail("passwordlogin", "密码错误");
            }
            return Results.Json(JsonModel<LoginReply>.Ok(new LoginReply { key = account.Token }));
        }

        /// <summary>
        /// Makes a code for the address and writes it to the server's log, where the user of the
        /// stand-in reads it instead of a mail or a text message.
        /// </summary>
        static async Task<IResult> SendRegisterCode(HttpRequest request, string field, Dictionary<string, string> codes)
        {
            IFormCollection form = await Program.ReadForm(request);
            string address = form[field].ToString().Trim();
            if (address.Length == 0)
            {
                return Fail(field, "号码不能为空");
            }
            string code = Random.Shared.Next(100000, 1000000).ToString();
            lock (codes)
            {
                codes[address] = code;
            }
            Console.WriteLine("register code for {0} ({1}): {2}", address, field, code);
            return Results.Json(JsonModel<string>.Ok(string.Empty));
        }

        static async Task<IResult> Register(HttpRequest request, ShopData data, Dictionary<string, string> codes)
        {
            IFormCollection form = await Program.ReadForm(request);
            string name = form["myname"].ToString().Trim();
            string password = form["password"].ToString();
            string sent;
            lock (codes)
            {
                codes.TryGetValue(name, out sent);
            }
            ShopAccount account = new ShopAccount { Account = name, Password = password, Token = Guid.NewGuid().ToString("N").Substring(0, 16) };
            lock (data.Accounts)
            {
                if (data.FindAccount(name) != null)
                {
                    return Fail("myname", "输入的会员名称已被使用");
                }
                if (sent == null || sent != form["identifycode"].ToString().Trim())
                {
                    return Fail("identifycode", "验证码错误");
                }
                if (password.Length == 0)
                {
                    return Fail("password", "密码不能为空");
                }
                data.Accounts.Add(account);
            }
            lock (data.Carts)
            {
                data.Carts[account.Token] = new List<CartItem>();
            }
            lock (codes)
            {
                codes.Remove(name);
            }
            return Results.Json(JsonModel<string>.Ok(string.Empty));
        }

        /// <summary>
        /// The error reply that the client parses: Data is the JSON text of a key/msg list, the key
        /// naming the form field that the message belongs to.
        /// </summary>
        static IResult Fail(string field, string message)
        {
            List<KeyMsg> errors = new List<KeyMsg> { new KeyMsg { key = field, msg = message } };
            return Results.Json(new JsonModel<string> { IsError = true, Data = JsonSerializer.Serialize(errors), Message = SimpleWebManager.FEED_BACK_FAIL });
        }
    }
}
