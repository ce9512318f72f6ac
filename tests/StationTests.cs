/*
 * Drives the check-in, check-out, combined and raw-material calls of MesDataProcess against the
 * shared fixture server, and in two tests against a CannedServer with a fixed reply. The fixture
 * server keeps state between calls, so several tests first check a cell in or out and then assert
 * on a later call. Bar codes differ between tests apart from HOLD0001, which both tests that use
 * it expect to be refused. Being in the Mes collection keeps these tests from running alongside
 * the other classes that share the fixture.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyleRa.MES.Enums;
using CyleRa.Models;
using Xunit;
using static CyleRa.MES.Tests.MesServerFixture;

namespace CyleRa.MES.Tests
{
    [Collection("Mes")]
    public class StationTests
    {
        private readonly MesServerFixture _fixture;
        private readonly IMes _mes = new MesDataProcess();

        public StationTests(MesServerFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Tests call this more than once on one bar code to build up server state before the call
        /// they assert on.
        /// </summary>
        private Task<(bool res, string message, MesResType mesResType)> CheckIn(string barCode) =>
            _mes.SingleCellInStationAsync(_fixture.Url("in"), Site, Line, Equip, Material, User, barCode);

        /// <summary>
        /// Checks one cell out with the given result. A result of NG makes a later check-in of that
        /// cell fail, as the rejection test shows.
        /// </summary>
        private Task<(bool res, string message, MesResType mesResType)> CheckOut(string barCode, string result) =>
            _mes.SingleCellOutStationAsync(_fixture.Url("out"), Site, Line, Equip, "G11", Material, User, new BGearEntity { BarCode = barCode, Result = result }, 1, "");

        [Fact]
        public async Task SingleCellIsCheckedIn()
        {
            var (res, message, type) = await CheckIn("IN0001");

            Assert.True(res);
            Assert.Equal(MesResType.D, type);
            Assert.Equal("MES进站成功 ", message);
        }

        [Fact]
        public async Task CheckInIsRejectedAsHeldCheckedOutNgOrAlreadyIn()
        {
            // The order matters: REJ0001 must be checked in and then checked out as NG before its
            // asserted check-in, and REJ0002 is checked in once before the repeat whose reply is
            // asserted.
            var held = await CheckIn("HOLD0001");
            await CheckIn("REJ0001");
            await CheckOut("REJ0001", "NG");
            var outNg = await CheckIn("REJ0001");
            await CheckIn("REJ0002");
            var twice = await CheckIn("REJ0002");

            Assert.Equal((false, "HOLD0001已被冻结，请停线处理", MesResType.A), held);
            Assert.Equal((false, "REJ0001出站结果为NG，不能进站", MesResType.B), outNg);
            Assert.Equal((false, "REJ0002已进站，请勿重复进站", MesResType.C), twice);
        }

        [Fact]
        public async Task FtCellIsCheckedIn()
        {
            // The FT variant goes to the same in endpoint as the plain check-in.
            var (res, _, type) = await _mes.SingleFTCellInStationAsync(_fixture.Url("in"), Site, Line, Equip, Material, User, "FT0001");

            Assert.True(res);
            Assert.Equal(MesResType.D, type);
        }

        [Fact]
        public async Task BatchIsCheckedInOneResultACell()
        {
            // One call checks both cells in and returns one message and one type for each cell.
            var (res, messages, types) = await _mes.ManyCellInStationAsync(_fixture.Url("in"), Site, Line, Equip, Material, User, new List<string> { "BIN0001", "BIN0002" });

            Assert.True(res);
            Assert.Equal(new[] { MesResType.D, MesResType.D }, types);
            Assert.Equal(new[] { "进站成功", "进站成功" }, messages);
        }

        [Fact]
        public async Task RejectedBatchGivesEachCellItsRowDetail()
        {
            // BIN0101 is checked in on its own first, so the batch holds one cell that is already
            // in next to the held HOLD0001.
            await CheckIn("BIN0101");

            var (res, messages, types) = await _mes.ManyCellInStationAsync(_fixture.Url("in"), Site, Line, Equip, Material, User, new List<string> { "BIN0101", "HOLD0001" });

            Assert.False(res);
            // In a batch both refusals share type B, whereas the single-cell calls give C for a
            // repeat and A for a held cell; each message is that row's own detail.
            Assert.Equal(new[] { MesResType.B, MesResType.B }, types);
            Assert.Equal(new[] { "BIN0101已进站，请勿重复进站", "HOLD0001已被冻结，请停线处理" }, messages);
        }

        [Fact]
        public async Task BatchCheckInAlsoReturnsTheMatchedCellCodes()
        {
            // The fourth element gives the cell code matched to each requested bar code.
            var (res, _, types, cellCode) = await _mes.ManyCellInStationAsync1(_fixture.Url("in"), Site, Line, Equip, Material, User, new List<string> { "BIN0201", "BIN0202" });

            Assert.True(res);
            Assert.Equal(new[] { MesResType.D, MesResType.D }, types);
            Assert.Equal(new[] { "BIN0201", "BIN0202" }, cellCode);
        }

        [Fact]
        public async Task BatchCheckInMatchesEveryCellWhenOnlySomeRowsComeBack()
        {
            // The canned reply reports success but has a row only for BIN0302, so BIN0301 gets no
            // row.
            using (var server = new CannedServer("{\"success\":true,\"total\":1,\"rows\":[{\"identification\":\"BIN0302\",\"success\":true}]}"))
            {
                var (res, messages, types, cellCode) = await _mes.ManyCellInStationAsync1(server.Url, Site, Line, Equip, Material, User, new List<string> { "BIN0301", "BIN0302" });

                // The call still reports true. BIN0301 gets type B, the generic failure message
                // and an empty cell code, while BIN0302 is matched as usual.
                Assert.True(res);
                Assert.Equal(new[] { MesResType.B, MesResType.D }, types);
                Assert.Equal(new[] { "进站失败", "MES进站成功 " }, messages);
                Assert.Equal(new[] { "", "BIN0302" }, cellCode);
            }
        }

        [Fact]
        public async Task SingleCellIsCheckedOut()
        {
            // The cell must be checked in first; a later test shows that checking out a cell never
            // checked in fails.
            await CheckIn("OUT0001");

            var (res, message, type) = await CheckOut("OUT0001", "OK");

            Assert.True(res);
            Assert.Equal(MesResType.D, type);
            Assert.Equal("MES出站成功 ", message);
        }

        [Fact]
        public async Task CheckOutOfACellNeverCheckedInFails()
        {
            var (res, message, type) = await CheckOut("OUT0101", "OK");

            Assert.False(res);
            Assert.Equal(MesResType.B, type);
            Assert.Equal("OUT0101未进站，不能出站", message);
        }

        [Fact]
        public async Task BatchIsCheckedOutAndScanNgCodesCountAsNg()
        {
            // Both cells are checked in first. The only difference between them is the hyphen in
            // BOUT-0002, since both are then checked out with result OK.
            await _mes.ManyCellInStationAsync(_fixture.Url("in"), Site, Line, Equip, Material, User, new List<string> { "BOUT0001", "BOUT-0002" });
            var cells = new List<BGearEntity> { new BGearEntity { BarCode = "BOUT0001", Result = "OK" }, new BGearEntity { BarCode = "BOUT-0002", Result = "OK" } };

            var (res, messages, types) = await _mes.ManyCellOutStationAsync(_fixture.Url("out"), Site, Line, Equip, "G11", Material, User, cells, 1, "");
            // Checking in again after the check-out shows how each cell was recorded: BOUT0001 is
            // accepted, while BOUT-0002 is refused like a cell checked out as NG.
            var okAgain = await CheckIn("BOUT0001");
            var scanNgAgain = await CheckIn("BOUT-0002");

            Assert.True(res);
            Assert.Equal(new[] { MesResType.D, MesResType.D }, types);
            Assert.Equal(new[] { "出站成功", "出站成功" }, messages);
            Assert.Equal(MesResType.D, okAgain.mesResType);
            Assert.Equal(MesResType.B, scanNgAgain.mesResType);
        }

        [Fact]
        public async Task FailedBatchCheckOutMarksEveryCellWithTheReplyMessage()
        {
            // BOUT0101 is never checked in, so the check-out is refused.
            var cells = new List<BGearEntity> { new BGearEntity { BarCode = "BOUT0101", Result = "OK" } };

            var (res, messages, types) = await _mes.ManyCellOutStationAsync(_fixture.Url("out"), Site, Line, Equip, "G11", Material, User, cells, 1, "");

            // The reply's single summary message, not a row detail, is copied into the entry of
            // each cell.
            Assert.False(res);
            Assert.Equal(new[] { MesResType.B }, types);
            Assert.Equal(new[] { "1个电芯出站失败，详情看rows" }, messages);
        }

        [Fact]
        public async Task CellIsCheckedInAndOutInOneCall()
        {
            // An NG result is used so that the check-in that follows can show the combined call
            // recorded the check-out.
            var cell = new BGearEntity { BarCode = "IO0001", Result = "NG", Remark = "外观不良" };

            var (res, _, type) = await _mes.SingleCellInAndOutStationAsync(_fixture.Url("inout"), Site, Line, Equip, Material, User, cell, 1, "LOC01");
            // This gives type B, the same as a check-in after an NG check-out.
            var again = await CheckIn("IO0001");

            Assert.True(res);
            Assert.Equal(MesResType.D, type);
            Assert.Equal(MesResType.B, again.mesResType);
        }

        [Fact]
        public async Task OutboundBatchIsCheckedOutFromTheTypedModels()
        {
            // The cells are checked in through the batch call first, so the typed-model check-out
            // is accepted.
            await _mes.ManyCellInStationAsync(_fixture.Url("in"), Site, Line, Equip, Material, User, new List<string> { "OB0001", "OB0002" });
            var cells = new List<BGearEntity> { new BGearEntity { BarCode = "OB0001", Result = "OK" }, new BGearEntity { BarCode = "OB0002", Result = "OK" } };

            var (res, messages, types) = await _mes.OutboundInformationsAsync(_fixture.Url("out"), Site, Line, Equip, Material, User, cells);

            Assert.True(res);
            Assert.Equal(new[] { MesResType.D, MesResType.D }, types);
            // Unlike ManyCellOutStationAsync, each cell here gets the single-cell success text
            // with its trailing space rather than the batch text.
            Assert.Equal(new[] { "MES出站成功 ", "MES出站成功 " }, messages);
        }

        [Fact]
        public async Task OutboundCheckOutOfOneCellSlowerThanOneSecondIsStillAccepted()
        {
            // The 1100 passed with the reply is, going by the test name, a delay longer than one
            // second; the call must still succeed.
            using (var server = new CannedServer("{\"success\":true,\"total\":1,\"rows\":[{\"identification\":\"OB0101\",\"success\":true}]}", 1100))
            {
                var (res, messages, types) = await _mes.OutboundInformationsAsync(server.Url, Site, Line, Equip, Material, User, new List<BGearEntity> { new BGearEntity { BarCode = "OB0101", Result = "OK" } });

                Assert.True(res);
                Assert.Equal(new[] { MesResType.D }, types);
                Assert.Equal(new[] { "MES出站成功 " }, messages);
            }
        }

        [Fact]
        public async Task RawMaterialLotIsCheckedAndAnUnknownOneRefused()
        {
            // Two lots are checked against material RM001: LOT0001 is accepted, and LOT9999 is
            // refused as not belonging to it.
            var known = await _mes.RawMaterialStationAsync(_fixture.Url("material"), "RM001", Equip, "LOT0001");
            var unknown = await _mes.RawMaterialStationAsync(_fixture.Url("material"), "RM001", Equip, "LOT9999");

            Assert.Equal((true, "原材料上传成功", MesResType.D), known);
            Assert.Equal((false, "批次LOT9999不属于物料RM001", MesResType.B), unknown);
        }
    }
}
