// Example: one line's flow through CyleRa.MES, run against the MES server stand-in (stubs/MesServer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.MES.Enums;
using CyleRa.Models;

namespace CyleRa.MES.Example
{
    public static class Program
    {
        /// <summary>
        /// Runs the steps in a fixed order against the server named by the first argument: login,
        /// parameter fetch, check-in of two cells, check-out of the same cells, then a result
        /// upload for the first cell.
        /// </summary>
        public static async Task Main(string[] args)
        {
            // The default ends in a slash, because each endpoint below is made by appending a path
            // such as "login"; a server given as an argument needs the slash too.
            string server = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            // As a program started from its own folder has it, so that 采集项目表.csv is found.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            // Gives MESApiHelper the app id, key and token URL before any MES call is made.
            MESApiHelper.Initialize("line01", "key01", server + "api/oauth/token");
            IMes mes = new MesDataProcess();
            const string site = "S01", line = "L01", equip = "E01", material = "M001", user = "op01";

            var login = await mes.LoginEnyityAsync(server + "login", site, line, equip, user, "123456");
            Console.WriteLine($"员工登录: {login.res}, 权限等级 {login.mesuserName}");

            var param = await mes.GetParamSetRequestAsync(server + "param/get", site, line, equip, material, user);
            Console.WriteLine($"参数获取: {param.Data?.success}, {param.Data?.rows?.Sum(r => r.tagList.Count)} 个参数");

            // The time of day keeps barcodes apart between runs: at 14:05:09 the cells are
            // EX14050901 and EX14050902.
            string stamp = DateTime.Now.ToString("HHmmss");
            var cells = new List<BGearEntity>
            {
                new BGearEntity { BarCode = $"EX{stamp}01", Result = "OK", TestTime = DateTime.Now.ToString(), CCDBottomFillet25DInspectionResult = "OK" },
                new BGearEntity { BarCode = $"EX{stamp}02", Result = "NG", TestTime = DateTime.Now.ToString(), Remark = "外观不良" },
            };
            // Check-in sends only the barcodes; the full entities, with results and remarks, go to
            // check-out.
            var checkIn = await mes.ManyCellInStationAsync(server + "in", site, line, equip, material, user, cells.Select(c => c.BarCode).ToList());
            Console.WriteLine($"进站: {checkIn.res}, {string.Join(", ", checkIn.mesResType)}");

            var checkOut = await mes.OutboundInformationsAsync(server + "out", site, line, equip, material, user, cells);
            Console.WriteLine($"出站: {checkOut.res}, {string.Join(", ", checkOut.mesResType)}");

            // Only the first cell is uploaded, with type DD and an empty last argument.
            var result = await mes.ProducResultParamAsync(server + "result", site, line, equip, material, user, cells[0], MesUploadType.DD, "");
            Console.WriteLine($"结果上传: {result.res}");
        }
    }
}
