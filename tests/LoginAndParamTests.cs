/*
 * Checks the login and parameter calls of MesDataProcess, through IMes, against the server that
 * MesServerFixture starts. The login tests cover a right password, a wrong one, and a known and an
 * unknown card number. The parameter tests read material M001's settings and change tag T002, then
 * read it back. The change persists on the shared server for the rest of the run, but the read
 * test looks only at T001, so the order in which tests run doesn't matter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.MES.Models;
using Xunit;
using static CyleRa.MES.Tests.MesServerFixture;

namespace CyleRa.MES.Tests
{
    [Collection("Mes")]
    public class LoginAndParamTests
    {
        private readonly MesServerFixture _fixture;
        private readonly IMes _mes = new MesDataProcess();

        public LoginAndParamTests(MesServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task PasswordLoginReturnsThePermissionLevel()
        {
            // The third element of the returned tuple is compared with the level the server holds
            // for op01.
            var (res, _, level) = await _mes.LoginEnyityAsync(_fixture.Url("login"), Site, Line, Equip, "op01", "123456");

            Assert.True(res);
            Assert.Equal("2", level);
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithTheServerMessage()
        {
            var (res, message, level) = await _mes.LoginEnyityAsync(_fixture.Url("login"), Site, Line, Equip, "op01", "654321");

            Assert.False(res);
            Assert.Equal("用户名或密码错误", message);
            // A refused login gives an empty level rather than null.
            Assert.Equal("", level);
        }

        [Fact]
        public async Task CardLoginAcceptsAKnownCardAndRefusesAnUnknownOne()
        {
            // Called with a card number in place of user and password; on failure the message
            // names the unknown card.
            var known = await _mes.LoginEnyityAsync(_fixture.Url("login"), Site, Line, Equip, "CARD0001");
            var unknown = await _mes.LoginEnyityAsync(_fixture.Url("login"), Site, Line, Equip, "CARD9999");

            Assert.True(known.res);
            Assert.False(unknown.res);
            Assert.Equal("卡号不存在: CARD9999", unknown.message);
        }

        [Fact]
        public async Task ParamSetOfAMaterialIsFetched()
        {
            var (data, _) = await _mes.GetParamSetRequestAsync(_fixture.Url("param/get"), Site, Line, Equip, Material, User);

            Assert.True(data.success);
            var tag = data.rows.Single(r => r.tagGroupCode == "G01").tagList.Single(t => t.tagCode == "T001");
            Assert.Equal("12", tag.standardValue);
            Assert.Equal("14", tag.maxValue);
        }

        [Fact]
        public async Task ChangedParamsAreReportedAndReadBack()
        {
            // minValue and maxValue are given as numbers here but are read back below as the
            // strings "55" and "75".
            var change = new TagListItem { tagCode = "T002", unitBefore = "m/min", standardValueBefore = "60", minValueBefore = 50, maxValueBefore = 70, unitAfter = "m/min", standardValueAfter = "65", minValueAfter = 55, maxValueAfter = 75 };

            var (res, _) = await _mes.ParamChangeAsync(_fixture.Url("param/change"), Site, Line, Equip, Material, User, new List<TagListItem> { change });
            // The read after the change shows whether the server kept the new values.
            var (data, _) = await _mes.GetParamSetRequestAsync(_fixture.Url("param/get"), Site, Line, Equip, Material, User);

            Assert.True(res);
            var tag = data.rows.SelectMany(r => r.tagList).Single(t => t.tagCode == "T002");
            Assert.Equal("65", tag.standardValue);
            Assert.Equal("55", tag.minValue);
            Assert.Equal("75", tag.maxValue);
        }
    }
}
