using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CyleRa.MES;
using CyleRa.MES.Enums;
using Xunit;

namespace CyleRa.MES.Tests
{
    public class OfflineTests
    {
        [Fact]
        public async Task CheckInWhileNothingListensGivesTheCatchResult()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            MESApiHelper.Initialize("app", "key", $"http://127.0.0.1:{port}/api/oauth/token");

            IMes mes = new MesDataProcess();
            var (res, message, type) = await mes.SingleCellInStationAsync($"http://127.0.0.1:{port}/in", "S1", "L1", "E1", "M1", "op", "CELL1");

            Assert.False(res);
            Assert.Equal(MesResType.B, type);
            Assert.Equal("调用进站接口超时或MES无返回信息!", message);
        }
    }
}
