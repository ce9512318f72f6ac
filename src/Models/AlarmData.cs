/*
 * Holds one equipment alarm: its type, content and code, with the times it started and ended.
 */
using System;

namespace CyleRa.Models
{
    /// <summary>
    /// 设备报警数据
    /// </summary>
    public class AlarmData
    {
        public string AlarmType { get; set; }
        public string AlarmContent { get; set; }
        public string AlarmCode { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
