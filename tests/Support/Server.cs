using System;
using System.Net;
using System.Net.Sockets;
using Brateza.UI.Core;
using Microsoft.AspNetCore.Builder;

namespace Tests
{
    /// <summary>
    /// The shop's server stand-in, started in the test process on a free loopback port.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly int Port;
        public readonly string BaseUrl;
        readonly WebApplication app;

        public ServerFixture()
        {
            Port = FreePort();
            BaseUrl = string.Format("http://127.0.0.1:{0}/", Port);
            app = ShopServer.Program.Build(Port);
            app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Opens this server's home page in the client's web view, as the start does.
        /// </summary>
        public UIView_UniWebView OpenHomePage()
        {
            return UIViewManager.Instance.GoTo<UIView_UniWebView>(BaseUrl + "app/homepage/index");
        }

        /// <summary>
        /// A link in the client's own scheme to this server, as its web pages write them; path
        /// such as "UpdateCredential?KEY=abc".
        /// </summary>
        public string SchemeLink(string path)
        {
            return string.Format("intedesign://127.0.0.1:{0}/{1}", Port, path);
        }

        /// <summary>
        /// The link that opens the scene of sceneId for key, or with a null key one that lacks it.
        /// </summary>
        public string SceneLink(string sceneId, string key)
        {
            return SchemeLink("Unity/Wapbrowser/Unityruntimeparam?SCENEID=" + sceneId + "&ARRANGESTEP=0" + (key == null ? string.Empty : "&KEY=" + key));
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
