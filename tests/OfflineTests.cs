/*
 * Checks that checking a cell in while no server listens gives a failed result with the no-reply
 * message instead of throwing. It then points the shared helper back at the fixture server.
 */
using System.Threading.Tasks;
using CyleRa.MES.Enums;
using Xunit;

namespace CyleRa.MES.Tests
{
    [Collection("Mes")]
    public class OfflineTests
    {
        private readonly MesServerFixture _fixture;

        public OfflineTests(MesServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task CheckInWhileNothingListensGivesTheCatchResult()
        {
            int port = MesServerFixture.FreePort();
            // The token URL uses the same free port, so the helper's token request cannot reach a
            // server either.
            MESApiHelper.Initialize("line01", "key01", $"http://127.0.0.1:{port}/api/oauth/token");
            try
            {
                IMes mes = new MesDataProcess();
                var (res, message, type) = await mes.SingleCellInStationAsync($"http://127.0.0.1:{port}/in", "S01", "L01", "E01", "M001", "op01", "OFF0001");

                Assert.False(res);
                Assert.Equal(MesResType.B, type);
                Assert.Equal("调用进站接口超时或MES无返回信息!", message);
            }
            finally
            {
                // This runs in finally, so the static helper is set back even when an assertion
                // fails.
                _fixture.UseServer();
            }
        }
    }
}
