using System;
using System.Net;
using System.Net.Sockets;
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
