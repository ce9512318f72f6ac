using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyleRa.MES.Enums;
using CyleRa.MES.Models;
using CyleRa.Models;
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
            var (res, message) = await _mes.ProductProcessParamAsync(_fixture.Url("process"), Site, User, Equip, Line, Material, MesUploadType.ZZ, new List<ProductProcessParam> { new ProductProcessParam() });

            Assert.True(res);
            Assert.Null(message);
        }

        [Fact]
        public async Task EquipmentStatusIsUploaded()
        {
            var faults = new List<FaultCodeList> { new FaultCodeList { faultCode = "F001" } };

            var (res, _) = await _mes.UploadEquStatusAsync(_fixture.Url("status"), Site, Line, Equip, Material, User, Guid.NewGuid().ToString(), "2", faults);

            Assert.True(res);
        }

        [Fact]
        public async Task AlarmsAreUploadedAndAnEmptyListSendsNothing()
        {
            var alarm = new AlarmData { AlarmType = "1", AlarmContent = "急停按下", AlarmCode = "A001", StartTime = DateTime.Now.AddMinutes(-5), EndTime = DateTime.Now };

            var sent = await _mes.UploadEquAlarmAsync(_fixture.Url("alarm"), Site, Line, Equip, Material, User, new List<AlarmData> { alarm }, Guid.NewGuid().ToString());
            var empty = await _mes.UploadEquAlarmAsync(_fixture.Url("alarm"), Site, Line, Equip, Material, User, new List<AlarmData>(), Guid.NewGuid().ToString());

            Assert.True(sent.res);
            Assert.Equal((false, ""), empty);
        }

        [Fact]
        public async Task EnergyReadingsAreUploaded()
        {
            var meters = new List<WattrMeter> { new WattrMeter { siteCode = Site, lineCode = Line, equipNum = Equip, electricMeterNum = "EM01", accumulatedElectricity = 1234.5m } };

            var (res, _) = await _mes.UploadEquEnergyAsync(_fixture.Url("energy"), Site, Line, Equip, User, new List<string> { "EM01" }, meters);

            Assert.True(res);
        }

        [Fact]
        public async Task AirSpeedReadingsAreUploadedAndAnEmptyListSendsNothing()
        {
            var sent = await _mes.UploadDeviceCollectDataAsync(_fixture.Url("collect"), Equip, new List<string> { "AS01", "AS02" }, new List<float> { 0.52f, 0.61f });
            var empty = await _mes.UploadDeviceCollectDataAsync(_fixture.Url("collect"), Equip, new List<string>(), new List<float>());

            Assert.True(sent.res);
            Assert.Equal((false, "采集数据为空，无需处理"), empty);
        }
    }
}
