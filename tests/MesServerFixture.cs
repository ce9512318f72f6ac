using System;
using System.Net;
using System.Net.Sockets;
using MesStub;
using Xunit;

namespace CyleRa.MES.Tests
{
    /// <summary>
    /// Starts the MES stand-in on a free port and points MESApiHelper at its token URL. The token
    /// in MESApiHelper is static, so every test class joins the one "Mes" collection.
    /// </summary>
    public class MesServerFixture : IDisposable
    {
        public const string Site = "S01", Line = "L01", Equip = "E01", Material = "M001", User = "op01";

        public MesServer Server { get; }

        public MesServerFixture()
        {
            Server = new MesServer(FreePort());
            Server.Start();
            UseServer();
        }

        public string Url(string path) => Server.BaseUrl + path;

        public void UseServer() => MESApiHelper.Initialize("line01", "key01", Url("api/oauth/token"));

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("Mes")]
    public class MesCollection : ICollectionFixture<MesServerFixture>
    {
    }
}
