using System;

namespace CyleRa.Helper
{
    public class LogHelper
    {
        private static readonly LogHelper _instance = new LogHelper();

        public static LogHelper Instance => _instance;

        private LogHelper()
        {
        }

        /// <summary>
        /// 写入普通日志
        /// </summary>
        public void WriteLog(string message)
        {
            WriteLog(message, "Log");
        }

        /// <summary>
        /// 写入日志，name 为日志文件夹名称，例如 MESTime
        /// </summary>
        public void WriteLog(string message, string name)
        {
            DateTime nowDate = DateTime.Now;
            // One file per day in the folder named after the log.
            TxtHelper.WriteTxt(@"D:\APILog\Logs\" + name + @"\" + nowDate.ToString("yyyyMMdd") + ".txt", $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:{message}");
        }

        /// <summary>
        /// 写入异常日志，异常单独存放在 Error 文件夹
        /// </summary>
        public void WriteEX(string title, Exception ex)
        {
            WriteLog($"{title}:{ex}", "Error");
        }
    }
}
