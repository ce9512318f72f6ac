/*
 * Exercises three MESApiHelper calls against the server that MesServerFixture starts: token
 * handling, an OCV lookup and an inspection upload. The first test changes the helper's static
 * state, clearing the private _token and then initializing with a wrong key, so it must end by
 * restoring the fixture's key for the tests that follow it in the "Mes" collection.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using CyleRa.MES.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyleRa.MES.Tests
{
    [Collection("Mes")]
    public class ApiHelperTests
    {
        private readonly MesServerFixture _fixture;

        public ApiHelperTests(MesServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task TokenIsFetchedOnFirstUseSentAsBearerAndARefusedOneThrows()
        {
            // Forget the token that earlier tests fetched, so the next call is a first use.
            typeof(MESApiHelper).GetField("_token", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            MESApiHelper.Initialize("line01", "wrong-key", _fixture.Url("api/oauth/token"));
            // With no token cached, the status call must first ask the token URL; the wrong key is
            // refused, and the test expects a plain Exception with exactly this message.
            var ex = await Assert.ThrowsAsync<Exception>(() => MESApiHelper.SendRequestStringAsync(_fixture.Url("status"), HttpMethod.Post, "{\"statusCode\":\"1\"}"));
            Assert.Equal("获取 Token 失败", ex.Message);

            // Puts the right key back, so this call and later tests can get a token again.
            _fixture.UseServer();
            var reply = await MESApiHelper.SendRequestAsync<MesResponse>(_fixture.Url("status"), HttpMethod.Post, new { statusCode = "1" });

            Assert.True(reply.success);
        }

        [Fact]
        public async Task OcvOfTheListedSnsIsReturned()
        {
            // SN9999 is unknown to the server, so only SN0001 comes back, with 3.2851 as its OCV.
            string json = await MESApiHelper.GetOcvListAsync(_fixture.Url("ocv"), "W01", "C01", new List<string> { "SN0001", "SN9999" });

            var data = (JArray)JObject.Parse(json)["Data"];
            Assert.Single(data);
            Assert.Equal("SN0001", (string)data[0]["Sn"]);
            Assert.Equal(3.2851m, (decimal)data[0]["Ocv"]);
        }

        [Fact]
        public async Task InspectionResultIsUploaded()
        {
            var request = new InspectionRequest { WarehouseCode = "W01", CustomerCode = "C01", SnList = new List<string> { "SN0001", "SN0002" } };

            var reply = await MESApiHelper.UploadInspectionResultAsync(_fixture.Url("inspection"), request);

            Assert.True(reply.Success);
            Assert.Equal("已接收2个SN的检测结果", reply.Message);
        }
    }
}
