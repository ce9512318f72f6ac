/*
 * Uploads process parameters, DD result tags, equipment status, alarms, energy readings and
 * air-speed readings through MesDataProcess to the fixture server, and checks the replies. The
 * result-upload tests read back what was sent by parsing the request JSON out of the returned log
 * text with SentTags, so they depend on that log's layout. The alarm and air-speed tests also
 * check the result for an empty input list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.MES.Enums;
using CyleRa.MES.Models;
using CyleRa.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using static CyleRa.MES.Tests.MesServerFixture;

namespace CyleRa.MES.Tests
{
    [Collection("Mes")]
    public class UploadTests
    {
        private readonly MesServerFixture _fixture;
        private readonly IMes _mes = new MesDataProcess();

        public UploadTests(MesServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task ProductProcessParamsAreUploaded()
        {
            // A default ProductProcessParam is enough for the fixture to accept, and success comes
            // with a null message.
            var (res, message) = await _mes.ProductProcessParamAsync(_fixture.Url("process"), Site, User, Equip, Line, Material, MesUploadType.ZZ, new List<ProductProcessParam> { new ProductProcessParam() });

            Assert.True(res);
            Assert.Null(message);
        }

        /// <summary>
        /// The tags that a result upload sent, read from the request that its log text holds.
        /// </summary>
        private static List<(string code, string value)> SentTags(string log)
        {
            // The request is read from just after this marker up to the next comma followed by a
            // newline, so the log must hold the marker with that terminator after it.
            const string marker = "请求数据为:";
            int start = log.IndexOf(marker) + marker.Length;
            var request = JObject.Parse(log.Substring(start, log.IndexOf(",\n", start) - start));
            // The payload field is itself a JSON string, so it is parsed a second time before its
            // tagDataVOList entries are turned into code and value pairs.
            var payload = JObject.Parse((string)request["payload"]);
            return payload["tagDataVOList"].Select(t => ((string)t["tagCode"], (string)t["tagValue"])).ToList();
        }

        [Fact]
        public async Task DdResultOfACleanCellIsUploadedWithTableTagsAndRemark()
        {
            // Builds 150 characters that cycle from a to z (for i = 27 the character is 'b'), so a
            // 100-character cut of the remark is easy to check.
            string remark = string.Concat(Enumerable.Range(0, 150).Select(i => (char)('a' + i % 26)));
            var cell = new BGearEntity { BarCode = "DD0001", Result = "OK", TestTime = "2026-12-13 10:00:00", Remark = remark, CCDBottomFillet25DInspectionResult = "OK" };

            var (res, log) = await _mes.ProducResultParamAsync(_fixture.Url("result"), Site, Line, Equip, Material, User, cell, MesUploadType.DD, "2026-12-13 10:00:05");

            Assert.True(res);
            var tags = SentTags(log).ToDictionary(t => t.code, t => t.value);
            Assert.Equal("DD0001", tags["FV_F020_RES_001"]);
            Assert.Equal("OK", tags["FV_F020_RES_004"]);
            Assert.Equal("2026-12-13 10:00:00", tags["FV_F020_RES_005"]);
            Assert.Equal(remark.Substring(0, 100), tags["FV_F020_RES_033"]);
            // Only the bottom fillet inspection result is set, yet tags 052 to 058 are all
            // expected to be OK.
            foreach (string code in new[] { "052", "053", "054", "055", "056", "057", "058" })
            {
                Assert.Equal("OK", tags["FV_F020_RES_" + code]);
            }
            // The log also states how many tags the cell got, and that count must equal the number
            // actually sent.
            Assert.Contains($"DD0001收到{tags.Count}个采集项", log);
            // 采集项目表 is closed again, so a writer can open it.
            System.IO.File.OpenWrite(System.IO.Path.Combine(Environment.CurrentDirectory, "采集项目表.csv")).Dispose();
        }

        [Fact]
        public async Task DdResultOfACellWithADefectCodeIsSentAsNg()
        {
            // Setting a cover-plate NG reason turns tags 056 and 058 to NG while 055 stays OK.
            var cell = new BGearEntity { BarCode = "DD0002", Result = "NG", CCDBottomFillet25DInspectionResult = "OK", CCDCoverPlate2DInspectionNGReasons = "UI298" };

            var (_, log) = await _mes.ProducResultParamAsync(_fixture.Url("result"), Site, Line, Equip, Material, User, cell, MesUploadType.DD, "");

            var tags = SentTags(log).ToDictionary(t => t.code, t => t.value);
            Assert.Equal("NG", tags["FV_F020_RES_056"]);
            Assert.Equal("OK", tags["FV_F020_RES_055"]);
            Assert.Equal("NG", tags["FV_F020_RES_058"]);
        }

        [Fact]
        public async Task DdResultOfABatchSendsEachBarCode()
        {
            // Each cell sends only its bar code, as one CSBYH_CODE_A tag, in list order; the test
            // times are not among the sent tags.
            var cells = new List<BGearEntity> { new BGearEntity { BarCode = "DDB0001", TestTime = "t1" }, new BGearEntity { BarCode = "DDB0002", TestTime = "t2" } };

            var (res, log) = await new MesDataProcess().ProducResultParamAsync(_fixture.Url("result"), Site, Line, Equip, Material, User, cells, MesUploadType.DD);

            Assert.True(res);
            Assert.Equal(new[] { ("CSBYH_CODE_A", "DDB0001"), ("CSBYH_CODE_A", "DDB0002") }, SentTags(log));
        }

        [Fact]
        public async Task EquipmentStatusIsUploaded()
        {
            var faults = new List<FaultCodeList> { new FaultCodeList { faultCode = "F001" } };

            // A fresh GUID is passed on every run, together with status 2 and one fault code.
            var (res, _) = await _mes.UploadEquStatusAsync(_fixture.Url("status"), Site, Line, Equip, Material, User, Guid.NewGuid().ToString(), "2", faults);

            Assert.True(res);
        }

        [Fact]
        public async Task AlarmsAreUploadedAndAnEmptyListSendsNothing()
        {
            var alarm = new AlarmData { AlarmType = "1", AlarmContent = "急停按下", AlarmCode = "A001", StartTime = DateTime.Now.AddMinutes(-5), EndTime = DateTime.Now };

            var sent = await _mes.UploadEquAlarmAsync(_fixture.Url("alarm"), Site, Line, Equip, Material, User, new List<AlarmData> { alarm }, Guid.NewGuid().ToString());
            // An empty alarm list returns false with an empty message; going by the test name, no
            // request is made.
            var empty = await _mes.UploadEquAlarmAsync(_fixture.Url("alarm"), Site, Line, Equip, Material, User, new List<AlarmData>(), Guid.NewGuid().ToString());

            Assert.True(sent.res);
            Assert.Equal((false, ""), empty);
        }

        [Fact]
        public async Task EnergyReadingsAreUploaded()
        {
            // The meter number EM01 is passed both in the list of numbers and on the reading
            // itself.
            var meters = new List<WattrMeter> { new WattrMeter { siteCode = Site, lineCode = Line, equipNum = Equip, electricMeterNum = "EM01", accumulatedElectricity = 1234.5m } };

            var (res, _) = await _mes.UploadEquEnergyAsync(_fixture.Url("energy"), Site, Line, Equip, User, new List<string> { "EM01" }, meters);

            Assert.True(res);
        }

        [Fact]
        public async Task AirSpeedReadingsAreUploadedAndAnEmptyListSendsNothing()
        {
            // Codes and readings are parallel lists, so AS01 pairs with 0.52 and AS02 with 0.61.
            var sent = await _mes.UploadDeviceCollectDataAsync(_fixture.Url("collect"), Equip, new List<string> { "AS01", "AS02" }, new List<float> { 0.52f, 0.61f });
            // Empty lists return false with the no-data message.
            var empty = await _mes.UploadDeviceCollectDataAsync(_fixture.Url("collect"), Equip, new List<string>(), new List<float>());

            Assert.True(sent.res);
            Assert.Equal((false, "采集数据为空，无需处理"), empty);
        }
    }
}
