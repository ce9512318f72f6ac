/*
 * Wraps each MES web interface the station uses in one async method. Each method builds a request
 * from its arguments, either as a model object or as a hand-built JSON tree. It serializes the
 * request, posts it through MESApiHelper.SendRequestStringAsync and times the call with a
 * Stopwatch, then turns the JSON reply into a result tuple. Calls that get past their input checks
 * write the request, elapsed time and reply to an hourly text log, kept in one folder per day and
 * per interface, and the check-in and check-out calls also note any call over one second in the
 * MESTime log. The private GetInMesResType and GetOutMesResType helpers turn a reply's success
 * flag and category letter into MesResType values, and batch calls first fill their lists with
 * failure defaults from GetListString and GetMesType. Every public method catches its own
 * exceptions and logs them through LogHelper, so callers get a failure tuple rather than an
 * exception.
 */
using CyleRa.Helper;
using CyleRa.MES.Enums;
using CyleRa.MES.Models;
using CyleRa.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.MES
{
    /// <summary>
    /// The class has no fields. Each method works only on its arguments and locals, so calls made
    /// through one instance share no state through it.
    /// </summary>
    public class MesDataProcess : IMes
    {  /// <summary>
       /// 员工权限校验
       /// </summary>
       /// <param name="url">地址</param>
       /// <param name="siteCode">工厂区域</param>
       /// <param name="lineCode">产线名称</param>
       /// <param name="equipNum">设备编号</param>
       /// <param name="userName">用户账号</param>
       /// <param name="passWord">密码</param>
       /// <returns></returns>
        public async Task<(bool res, string message,string mesuserName)> LoginEnyityAsync(string url, string siteCode, string lineCode, string equipNum, string userName, string passWord)
        {
            // The password overload starts every result at its failure value. res becomes true
            // only when the reply says success and carries neither a code nor a message. The third
            // item is not a name: it receives rows[0].permissionLevel, and only when that row's
            // username equals the userName that was sent.
            bool res = false;
            string resJson = "";
            string message = "";
            string mesuserName = "";
            try
            {
                LoginEnyity model = new LoginEnyity
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    userName = userName,
                    passWord = passWord
                };
                // nowDate is taken before the request and is used three ways: it names the day
                // folder, it picks the hour file, and it is the first timestamp in the log line.
                // The second timestamp is nowDate plus the elapsed time, not a fresh clock read.
                // For example, a call that starts at 08:59:59.900 and takes 250 ms logs
                // 09:00:00.150 as its reply time, but still goes into the 08 file of that day.
                DateTime nowDate = DateTime.Now;
                string postData = JsonConvert.SerializeObject(model);
                // logData is a second copy of the request with the password replaced by asterisks.
                // Every log line in this method uses logData, so the hour log never holds the
                // password, while postData with the real password goes only to the HTTP call.
                string logData = JsonConvert.SerializeObject(new LoginEnyity { siteCode = siteCode, lineCode = lineCode, equipNum = equipNum, userName = userName, passWord = "******" });
                Stopwatch sw = Stopwatch.StartNew();
                // The await keeps the calling context free while MES answers. Whatever the helper
                // returns as null or empty is handled by the next check, before any parsing.
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postData);
                sw.Stop();
                // An empty reply is logged and returns (false, "", ""), so the caller gets no
                // message text to show for this case.
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用员工权限校验接口:{url},请求数据为:{logData},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\员工权限校验\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, message,mesuserName);
                }
                // The reply is parsed with JsonConvert directly, not through ReturnMesMsg.
                // Malformed JSON therefore throws and ends in the catch below with its fixed
                // message, instead of becoming a null object.
                var res1 = JsonConvert.DeserializeObject<MesResponseLogin>(result);
                // All four conditions must hold. A reply with success true but a non-empty code or
                // message is treated as a failure. For example, {"success":true,"message":"warn"}
                // goes to the else branch, and the caller gets "warn" with res false.
                if (res1 != null && res1.success && string.IsNullOrEmpty(res1.code) && string.IsNullOrEmpty(res1.message))
                {
                    // Only the first row is looked at, and the comparison is an exact,
                    // case-sensitive string match. If the names differ, res still becomes true but
                    // the permission level stays empty. A successful reply with an empty rows list
                    // throws here and ends in the catch with res false.
                    if(res1.rows[0].username==userName)
                    {
                        mesuserName = res1.rows[0].permissionLevel;
                    }
                    res = true;
                    // The condition above forces res1.message to be null or empty, so a successful
                    // login always returns an empty message.
                    message = res1.message;
                    // result is already JSON text, so serializing it again wraps it in quotes and
                    // escapes the inner quotes. A reply {"success":true} is therefore logged as
                    // "{\"success\":true}".
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用员工权限校验接口:{url},请求数据为:{logData}\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\员工权限校验\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // The failure log holds res1 serialized again from the model, not the raw
                    // reply, so reply fields that MesResponseLogin does not declare are missing
                    // from it. A reply of JSON null parses to a null object and logs an empty
                    // result.
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    // The fixed fallback text is used only when the reply parsed to null.
                    // Otherwise the reply's own message is returned, which can be empty when
                    // success is false or a code is set without a message.
                    message = res1?.message ?? "未知错误";
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用员工权限校验接口：{url},请求数据为：{logData}\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时：{sw.ElapsedMilliseconds}ms,返回结果：{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\员工权限校验\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building, sending, parsing or reading rows[0] lands here. The
                // caller gets a fixed text with no exception details, which go only to
                // LogHelper.WriteEX.
                message = "调用员工权限校验接口发生异常";
                resJson = @"调用员工权限校验接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("调用员工权限校验接口", ex);
            }
            return (res, message, mesuserName);
        }
        /// <summary>
        /// 员工权限校验
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="siteCode">工厂区域</param>
        /// <param name="lineCode">产线名称</param>
        /// <param name="equipNum">设备编号</param>
        /// <param name="UserCardID">员工卡号</param>
        /// <returns></returns>
        public async Task<(bool res, string message)> LoginEnyityAsync(string url, string siteCode, string lineCode, string equipNum, string UserCardID)
        {
            // The card overload follows the same flow as the password overload, but sends
            // userCardID instead of a user name and password. It parses into MesResponse and
            // returns no permission level. Its log lines hold postData as sent, because this
            // request carries no password field.
            bool res = false;
            string resJson = "";
            string message = "";
            try
            {
                LoginEnyity model = new LoginEnyity
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    userCardID = UserCardID,
                };
                DateTime nowDate = DateTime.Now;
                string postData = JsonConvert.SerializeObject(model);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postData);
                sw.Stop();
                // An empty reply returns (false, ""), the same as the password overload, with the
                // request and elapsed time logged.
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用员工权限校验接口:{url},请求数据为:{postData},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\员工权限校验\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, message);
                }
                // Direct JsonConvert parsing: malformed JSON throws into the catch rather than
                // yielding null.
                var res1 = JsonConvert.DeserializeObject<MesResponse>(result);
                // Success again needs both code and message empty, so the message returned on
                // success is always empty.
                if (res1 != null && res1.success && string.IsNullOrEmpty(res1.code) && string.IsNullOrEmpty(res1.message))
                {
                    res = true;
                    message = res1.message;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用员工权限校验接口:{url},请求数据为:{postData}\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\员工权限校验\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // The failure log records the parsed object serialized again, or an empty text
                    // when the reply parsed to null.
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    message = res1?.message ?? "未知错误";
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用员工权限校验接口：{url},请求数据为：{postData}\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时：{sw.ElapsedMilliseconds}ms,返回结果：{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\员工权限校验\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // Exceptions give the fixed failure text. The details reach only LogHelper.
                message = "调用员工权限校验接口发生异常";
                resJson = @"调用员工权限校验接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("调用员工权限校验接口", ex);
            }
            return (res, message);
        }

        /// <summary>
        /// Asks MES for the parameter set-points of one material on this equipment. Whenever the
        /// reply parses, the parsed ParamReturnData is returned, even when its success flag is
        /// false, so callers must check Data.success and not only Data != null. The message item is
        /// empty on success, holds the reply's message on failure, and holds exception text when an
        /// exception occurs.
        /// </summary>
        public async Task<(ParamReturnData Data, string message)> GetParamSetRequestAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName)
        {
            string resJson = "";
            string mesage = "";
            try
            {
                // An anonymous object serializes with its property names as written, so the JSON
                // keys are exactly siteCode, lineCode, equipNum, materialCode and userName, in
                // that order.
                var model = new { siteCode, lineCode, equipNum, materialCode, userName };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                // A new Stopwatch followed by Start() behaves like Stopwatch.StartNew(), which
                // other methods here use. Only the HTTP round trip falls between Start and Stop.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备参数设定值请求接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备参数设定值请求\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply gives (null, ""): no data and no message. The request is
                    // logged under the set-point folder.
                    return (null, mesage);
                }
                // ReturnMesMsg swallows parse errors, so a malformed reply becomes null. It then
                // goes to the else branch, and the caller gets the fixed empty-result text rather
                // than an exception.
                var res1 = ReturnMesMsg<ParamReturnData>(result);
                if (res1 != null && res1.success)
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备参数设定值请求接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备参数设定值请求\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // The failure log holds the raw reply text when the reply parsed, and an empty
                    // text when it did not.
                    var resData = res1 == null ? "" : result;
                    mesage = res1 == null ? "MES返回结果为空" : res1.message;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备参数设定值请求接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备参数设定值请求\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                // Both branches return res1. On the failure path that is either null or an object
                // with success false.
                return (res1, mesage);
            }
            catch (Exception ex)
            {
                // Unlike the login methods, the returned message includes ex.Message, and the data
                // item is null.
                mesage = "设备参数设定值请求接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("设备参数设定值请求接口", ex);
                return (null, mesage);
            }
        }

        /// <summary>
        /// Sends the changed items with the change time. The result and message come from the
        /// reply's success and message.
        /// </summary>
        public async Task<(bool res, string mesage)> ParamChangeAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<TagListItem> paramChangeItems)
        {
            // Reports changed parameter tags. The log line is written before the reply is parsed,
            // so empty and unparseable replies are logged raw as well. res copies the reply's
            // success flag directly, with no check of code or message.
            bool res = false;
            string resJson = "";
            string mesage = "";
            try
            {
                // changeTime reads the clock separately from nowDate and to the second only. The
                // sent change time can therefore fall on a different second than the log's
                // millisecond timestamp, for example 10:00:00 sent against 09:59:59.999 logged.
                // tagList is sent as the caller's list.
                ParamChange model = new ParamChange
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    materialCode = materialCode,
                    userName = userName,
                    changeTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    tagList = paramChangeItems,
                };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                Stopwatch sw = new Stopwatch();
                sw.Start();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                // The log is written whatever the reply was. An empty reply appears with an empty
                // result at the end of the line.
                resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用参数设定值变更接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\参数设定值变更\" + nowDate.ToString("HH") + ".txt", resJson);
                // An empty or malformed reply leaves res1 null, and the method returns (false,
                // "").
                var res1 = ReturnMesMsg<MesResponse>(result);
                if (res1 != null)
                {
                    res = res1.success;
                    mesage = res1.message;
                }
            }
            catch (Exception ex)
            {
                mesage = "参数设定值变更接口发生异常：" + ex.Message;
                resJson = @"参数设定值变更接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("参数设定值变更接口", ex);
            }
            return (res, mesage);
        }

        /// <summary>
        /// Checks in one barcode. mesResType starts at D, so the early empty-reply return and a
        /// failure with an unrecognised category both come back as D with res false. The boolean is
        /// what tells success from failure.
        /// </summary>
        public async Task<(bool res, string message, MesResType mesResType)> SingleCellInStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, string BarCode)
        {
            bool res = false;
            string resJson = "";
            string mesage = "";
            MesResType mesResType = MesResType.D;
            try
            {
                // productType is always sent as "OK", and the barcode travels in the
                // identification field.
                SingleCellInStation model = new SingleCellInStation
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    materialCode = materialCode,
                    userName = userName,
                    identification = BarCode,
                    productType = "OK"
                };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                Stopwatch sw = new Stopwatch();
                sw.Start();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                // Only calls longer than 1000 ms add a MESTime line: 1000 ms is not logged, 1001
                // ms is. This line is written in addition to the per-hour interface log.
                long outTime = sw.ElapsedMilliseconds;
                if (outTime>1000)
                {
                    LogHelper.Instance.WriteLog(string.Format("钢壳进站PC<=>MES上传耗时:{0}ms,钢壳码:{1}", outTime, BarCode), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns (false, "", D) after logging.
                    return (res, mesage, mesResType);
                }
                var res1 = ReturnMesMsg<MesResponseSingle>(result);
                // On success GetInMesResType always takes its success branch, because res1.success
                // is already true. The type is set to D and the message to the fixed success text;
                // any category or message in the reply is not used.
                if (res1.success)
                {
                    res = true;
                    GetInMesResType(res1, BarCode, ref mesage, ref mesResType);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    var resData = res1 == null ? "" : result;
                    mesage = res1.message;
                    // On failure the message comes from the reply, and the category letter picks
                    // A, B, C or D. A null category, or a letter outside A to D, matches no case
                    // and leaves mesResType at its starting D.
                    switch (res1.category)
                    {
                        case "A": mesResType = MesResType.A; break;
                        case "B": mesResType = MesResType.B; break;
                        case "C": mesResType = MesResType.C; break;
                        case "D": mesResType = MesResType.D; break;
                    }
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // Every exception, not only a timeout, returns the same fixed text about a timeout
                // or missing reply, with type B and res false.
                mesage = "调用进站接口超时或MES无返回信息!";
                mesResType = MesResType.B;
                resJson = @"产品进站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品进站信息（组装）接口", ex);
            }
            return (res, mesage, mesResType);
        }

        /// <summary>
        /// Checks in one barcode by wrapping it in the batch model: a one-entry identificationList
        /// and an empty containerCodeList. The message slot here returns resJson, so callers get
        /// the formatted log record, or the exception text, rather than a short MES message.
        /// mesResType starts at default(MesResType), the enum's zero value, and is only changed on
        /// success.
        /// </summary>
        public async Task<(bool res, string message, MesResType mesResType)> SingleFTCellInStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, string BarCode)
        {
            bool res = false;
            string resJson = "";
            MesResType mesResType = default(MesResType);
            try
            {
                ManyCellInStation model = new ManyCellInStation
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    materialCode = materialCode,
                    userName = userName,
                    identificationList = new List<string> { BarCode },
                    containerCodeList = new List<string>()
                };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                // StartNew starts timing just before the request. The MESTime threshold below is
                // the same 1000 ms as in the single check-in.
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                if (outTime>1000)
                {
                    LogHelper.Instance.WriteLog(string.Format("钢壳进站PC<=>MES上传耗时:{0}ms,钢壳码:{1}", outTime, BarCode), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns the log text as the message, with res false.
                    return (res, resJson, mesResType);
                }
                // Direct JsonConvert parsing: malformed JSON throws into the catch.
                var res1 = JsonConvert.DeserializeObject<MesResponseSingle>(result);
                if (res1.success)
                {
                    res = true;
                    // Only the type from GetInMesResType lasts, set to D on this branch. The
                    // message it writes into resJson is replaced by the log record on the next
                    // line.
                    GetInMesResType(res1, BarCode, ref resJson, ref mesResType);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // The failure branch changes only the log text. res stays false and the type
                    // stays at its default.
                    var resData = res1 == null ? "" : result;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes the returned message, and the type stays at
                // default(MesResType).
                resJson = @"产品进站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品进站信息（组装）接口", ex);
            }
            return (res, resJson, mesResType);
        }

        /// <summary>
        /// Registers one raw-material lot barcode against a material code and equipment. It starts
        /// at "失败" with type B, and the mapping after logging sets D on success, B with the reply's
        /// message on failure, and UnKnow when the reply could not be parsed.
        /// </summary>
        public async Task<(bool res, string message, MesResType mesResType)> RawMaterialStationAsync(string url,string MaterialCode, string equipNum, string BarCode)
        {
            bool res = false;
            string resJson = "";
            string mesMessage = "失败";
            MesResType mesResType = MesResType.B;
            try
            {
                // The request is a JObject with four keys. workOrderNum is always sent empty, and
                // the single barcode goes into the materialLotCodeList array, so the body looks
                // like
                // {"materialCode":…,"workOrderNum":"","mesEquipNum":…,"materialLotCodeList":[barcode]}.
                var param = new JObject();
                param.Add("materialCode", MaterialCode);
                param.Add("workOrderNum", "");
                param.Add("mesEquipNum", equipNum);
                var materialLotCodeList = new JArray();
                materialLotCodeList.Add(BarCode);
                param.Add("materialLotCodeList", materialLotCodeList);
                DateTime nowDate = DateTime.Now;
                var sw = new Stopwatch();
                sw.Start();
                // The JObject itself is passed to the helper, not a serialized string. The log
                // lines use param.ToString(), which Json.NET formats indented, so each logged
                // request spans several lines.
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, param);
                sw.Stop();
                if (string.IsNullOrEmpty(result))
                {
                    // An empty reply gets a fixed text that points the operator to MES
                    // maintenance, keeps type B and returns before any parsing.
                    mesMessage = "原材料接口失败，MES服务器或网络异常，请联系MES维护人员处理！";
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用原材料接口:{url},请求数据为:{param.ToString()},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\原材料\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, mesMessage, mesResType);
                }
                // ReturnMesMsg turns a malformed reply into null, which the mapping below reports
                // as UnKnow.
                var res1 = ReturnMesMsg<MaterialMesRespons>(result);
                // The failure log holds the parsed object serialized again, while the success log
                // holds the raw reply serialized as a quoted, escaped string.
                if (res1 == null || !res1.success)
                {
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用原材料接口:{url},请求数据为:{param.ToString()},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\原材料\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    res = true;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用原材料接口:{url},请求数据为:{param.ToString()},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\原材料\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                // The result mapping runs after logging and does not depend on which log branch
                // ran; it looks only at whether res1 is null and at its success flag.
                if (res1 != null)
                {
                    if (res1.success)
                    {
                        mesResType = MesResType.D;
                        mesMessage = "原材料上传成功";
                    }
                    else
                    {
                        mesResType = MesResType.B;
                        mesMessage = res1.message;
                    }
                }
                else
                {
                    mesResType = MesResType.UnKnow;
                    mesMessage = "原材料接口调用失败,请联系MES维护人员！";
                }
            }
            catch (Exception ex)
            {
                // An exception keeps the starting "失败" message and type B, with res false. The
                // details go to LogHelper only.
                resJson = @"原材料接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("原材料接口", ex);
            }
            return (res, mesMessage, mesResType);
        }

        /// <summary>
        /// Checks in a batch of barcodes and returns one message and one type per barcode, in
        /// listBar order. productType is fixed to "G11", and materialCode is not part of this
        /// request body.
        /// </summary>
        public async Task<(bool res, List<string> mesMessage, List<MesResType> mesResType)> ManyCellInStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<string> listBar)
        {
            bool res = false;
            string resJson = "";
            // These run before the try block, so a null listBar throws to the caller instead of
            // being caught. Each list has listBar.Count entries, so index i always lines up with
            // listBar[i].
            List<string> mesMessage = this.GetListString(listBar.Count, "进站失败");
            List<MesResType> mesResType = this.GetMesType(listBar.Count);
            try
            {
                ManyCellInStation model = new ManyCellInStation
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    userName = userName,
                    productType = "G11",
                    identificationList = new List<string>(listBar),
                };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                if (outTime>1000)
                {
                    // The slow-call line lists every barcode joined by commas, for example
                    // "A1,A2,A3".
                    LogHelper.Instance.WriteLog(string.Format("进站PC<=>MES上传耗时:{0}ms,电芯码:{1}", outTime, string.Join(",", listBar)), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns every barcode as "进站失败" with type B.
                    return (res, mesMessage, mesResType);
                }
                // The reply is read as a loose JObject rather than a typed model. Malformed JSON
                // throws into the catch, and the pre-filled defaults are returned.
                var response = JObject.Parse(result);
                // A missing or null success field reads as false, so such a reply takes the
                // failure branch.
                bool overallSuccess = response["success"]?.Value<bool>() ?? false;
                if (overallSuccess)
                {
                    res = true;
                    for (int i = 0; i < listBar.Count; i++)
                    {
                        // Every barcode gets the same reply-level message. When the message key is
                        // missing the text "进站成功" is used, but a message key holding an empty
                        // string gives "" to every barcode. Per-barcode rows are not read on
                        // success.
                        mesMessage[i] = response["message"]?.Value<string>() ?? "进站成功";
                        mesResType[i] = MesResType.D;
                    }
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // The failure message falls back to "进站失败" when the reply has no message. The
                    // types stay B from the defaults.
                    string errorMessage = response["message"]?.Value<string>() ?? "进站失败";
                    List<RowsItemIn> rows = null;
                    // Per-barcode rows are parsed only when the message contains the marker text
                    // checked here. Otherwise rows stays null, and every barcode gets the
                    // reply-level message.
                    if (errorMessage.Contains("详情看rows"))
                    {
                        rows = response["rows"].ToObject<List<RowsItemIn>>();
                    }
                    for (int i = 0; i < listBar.Count; i++)
                    {
                        // GetDetail returns null only when rows is null, so once rows were parsed,
                        // a barcode without a matching row gets "" rather than the reply-level
                        // message. For example, with rows for A1 only, A1 gets its moveInErrorInfo
                        // and A2 gets "".
                        string detail = GetDetail(rows, listBar[i]);
                        mesMessage[i] = detail ?? errorMessage;
                    }
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                resJson = @"产品进站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品进站信息（组装）接口", ex);
            }
            return (res, mesMessage, mesResType);
        }
        /// <summary>
        /// Finds the check-in error text for one barcode. A null list gives null, which the caller
        /// replaces with the general message. With a list, the first row whose identification
        /// matches exactly supplies moveInErrorInfo, and no match or a null info gives "".
        /// </summary>
        private string GetDetail(List<RowsItemIn> rows, string barcode)
        {
            if (rows == null)
            {
                return null;
            }
            var matchedRow = rows.FirstOrDefault(r => r.identification == barcode);
            return matchedRow?.moveInErrorInfo ?? "";
        }

        /// <summary>
        /// Checks in a batch with productType "OK" and materialCode included, parses the reply into
        /// the typed MesResponseIn, and also returns a cellCode list. Barcodes that get no row in a
        /// successful reply, and every barcode in a failed or empty reply, keep "进站失败", type B and
        /// an empty cellCode.
        /// </summary>
        public async Task<(bool res, List<string> mesMessage, List<MesResType> mesResType,List<string> cellCode)> ManyCellInStationAsync1(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName,List<string> listBar)
        {
            bool res = false;
            string resJson = "";
            List<string> mesMessage = this.GetListString(listBar.Count, "进站失败");
            List<MesResType> mesResType = this.GetMesType(listBar.Count);
            // cellCode starts as one empty string per barcode and is filled only for barcodes
            // matched by a reply row.
            List<string> cellCode = this.GetListString(listBar.Count, "");
            try
            {
                ManyCellInStation model = new ManyCellInStation
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    materialCode = materialCode,
                    userName = userName,
                    productType = "OK",
                    identificationList =new List<string>( listBar),
                };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                if (outTime > 1000)
                {
                    LogHelper.Instance.WriteLog(string.Format("进站PC<=>MES上传耗时:{0}ms,电芯码:{1}", outTime, string.Join(",", listBar)), "MESTime");
                }
                // An empty reply returns the three pre-filled lists unchanged.
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, mesMessage, mesResType, cellCode);
                }
                // Direct JsonConvert parsing: malformed JSON throws into the catch, and the
                // defaults are returned.
                var res1 = JsonConvert.DeserializeObject<MesResponseIn>(result);
                if (res1 != null && res1.success)
                {
                    res = true;
                    // Rows are matched to barcodes by identification, so their order in the reply
                    // does not matter.
                    GetInMesResType(res1, listBar, ref mesMessage, ref mesResType, ref cellCode);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // A failed or null reply changes only the log. All three lists keep their
                    // defaults and res stays false.
                    var resData = res1 == null ? "" : result;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品进站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                resJson = @"产品进站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品进站信息（组装）接口", ex);
            }
            return (res, mesMessage, mesResType, cellCode);
        }

        /// <summary>
        /// Checks out one wound cell with its quality result. The body nests one container holding
        /// one identification entry, and that entry holds one empty material lot. On success the
        /// outcome comes from the first reply row; on failure the type is always B.
        /// </summary>
        public async Task<(bool res, string message, MesResType mesResType)> SingleCellOutStationAsync(string url, string siteCode, string lineCode, string equipNum, string modelName, string materialCode, string userName, BGearEntity m, int type, string materialLotCodeLocator)
        {
            bool res = false;
            string resJson = "";
            string mesage = "";
            MesResType mesResType = MesResType.D;
            try
            {
                // The entry's ngCode is a JSON array holding a single empty string, [""], and the
                // material lot has both fields empty.
                var identiftyList = new JArray();
                var identifty = new JObject();
                identifty.Add("identification", m.BarCode);
                identifty.Add("qualityStatus", m.Result);
                identifty.Add("qrCode", "");
                identifty.Add("ngMessage", "");
                identifty.Add("ngCode", new JArray { "" });
                var materialLotList = new JArray();
                var materialLot = new JObject();
                materialLot.Add("materialLotCode", "");
                materialLot.Add("materialLotCodeLocator", "");
                materialLotList.Add(materialLot);
                identifty.Add("materialLotList", materialLotList);
                identiftyList.Add(identifty);
                var containerCodeAndIdentificationList = new JArray();
                var containerCodeAndIdentification = new JObject();
                containerCodeAndIdentification.Add("containerCode", "");
                containerCodeAndIdentification.Add("identiftyList", identiftyList);
                containerCodeAndIdentificationList.Add(containerCodeAndIdentification);
                // productType takes modelName, and completeQty and type are sent as the strings
                // "1" and "1", not as numbers.
                var param = new JObject();
                param.Add("siteCode", siteCode);
                param.Add("lineCode", lineCode);
                param.Add("equipNum", equipNum);
                param.Add("userName", userName);
                param.Add("materialCode", materialCode);
                param.Add("productType", modelName);
                param.Add("completeQty", "1");
                param.Add("type", "1");
                param.Add("containerCodeAndIdentificationList", containerCodeAndIdentificationList);
                DateTime nowDate = DateTime.Now;
                // The JObject is serialized with JsonConvert, which writes it unindented, unlike
                // the JObject.ToString() used for logging in the raw-material call.
                string postcontent = JsonConvert.SerializeObject(param);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                if (outTime>1000)
                {
                    LogHelper.Instance.WriteLog(string.Format("卷芯出站PC<=>MES上传耗时:{0}ms,卷芯码:{1}", outTime,m.BarCode), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns (false, "", D).
                    return (res, mesage, mesResType);
                }
                // Direct JsonConvert parsing: malformed JSON throws into the catch, which returns
                // type B.
                var res1 = JsonConvert.DeserializeObject<MesResponseOut>(result);
                if (res1.success)
                {
                    res = true;
                    // GetOutMesResType reads only rows[0]. A successful reply with null rows
                    // leaves the message empty and the type D.
                    GetOutMesResType(res1, m.BarCode, ref mesage, ref mesResType);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    var resData = res1 == null ? "" : result;
                    // On failure, the message is taken from the first row of the reply, or from the
                    // reply itself when it holds no rows.
                    mesage = res1.rows != null && res1.rows.Count > 0 ? res1.rows[0].message : res1.message;
                    // Failure always maps to B here, whatever category the reply or its rows
                    // carry.
                    mesResType = MesResType.B;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // An exception returns a fixed text and type B. ex.Message goes only to LogHelper.
                mesage = "产品出站信息（组装）接口发生异常";
                mesResType = MesResType.B;
                resJson = @"产品出站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品出站信息（组装）接口", ex);
            }
            return (res, mesage, mesResType);
        }

        /// <summary>
        /// Batch check-out. Entries start as B with the text "出站失败". The outcome is decided by
        /// the reply's success flag.
        /// </summary>
        public async Task<(bool res, List<string> mesage, List<MesResType> mesResType)> ManyCellOutStationAsync(string url, string siteCode, string lineCode, string equipNum, string modelName, string materialCode, string userName, List<BGearEntity> m, int type, string materialLotCodeLocator)
        {
            // Checks out a batch of cells. Each cell's message and type start as the defaults
            // shown in the summary, and the reply's overall success flag decides every entry at
            // once.
            bool res = false;
            string resJson = "";
            List<string> mesage = this.GetListString(m.Count, "出站失败");
            List<MesResType> mesResType = this.GetMesType(m.Count);
            try
            {
                var assembleLineList = new JArray();
                for (int i = 0; i < m.Count; i++)
                {
                    var batteryInfo = new JObject();
                    batteryInfo.Add("identification", m[i].BarCode);
                    batteryInfo.Add("qualityStatus", m[i].Result);
                    batteryInfo.Add("qrCode", "");
                    var ngcode = new List<String>();
                    var ngmessage = "";
                    // A barcode equal to "NG", or one containing a hyphen such as "AB-12", is
                    // marked as a scan failure: ngCode gets the fixed code and ngMessage becomes
                    // ",扫码NG", with a leading comma. Other barcodes send an empty ngCode array and
                    // an empty ngMessage.
                    if (m[i].BarCode == "NG" || m[i].BarCode.IndexOf("-")>=0)
                    {
                        ngcode.Add("UI00404");
                        ngmessage += ",扫码NG";
                    }
                    batteryInfo.Add("ngMessage", ngmessage);
                    // The list is turned into a JArray, so a clean cell sends "ngCode":[] and a
                    // scan failure sends a one-element array.
                    batteryInfo.Add("ngCode", new JArray(ngcode.ToArray()));
                    assembleLineList.Add(batteryInfo);
                }
                // This body carries no materialCode, sends containerCode empty and uses the key
                // assembleLineList for the cells, unlike the single check-out.
                var param = new JObject();
                param.Add("siteCode", siteCode);
                param.Add("lineCode", lineCode);
                param.Add("equipNum", equipNum);
                param.Add("userName", userName);
                param.Add("containerCode", "");
                param.Add("productType", modelName);
                param.Add("assembleLineList", assembleLineList);
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(param);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                if (outTime>1000)
                {
                    // The barcodes are gathered only when the call was slow, so the MESTime line
                    // can list them all.
                    List<string> listCode = new List<string>();
                    for (int i = 0; i < m.Count; i++)
                    {
                        listCode.Add(m[i].BarCode);
                    }
                    LogHelper.Instance.WriteLog(string.Format("卷芯出站PC<=>MES上传耗时:{0}ms,卷芯码:{1}", outTime, string.Join(",", listCode)), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns every cell as "出站失败" with type B.
                    return (res, mesage, mesResType);
                }
                // JObject.Parse throws on malformed JSON, and the catch then returns the defaults.
                var responseObj = JObject.Parse(result);
                bool overallSuccess = responseObj["success"]?.Value<bool>() ?? false;
                // A failure marks every cell B with the reply's message; a success marks every cell D.
                if (!overallSuccess)
                {
                    // When the reply has no message, each cell gets "出站失败". The local is named
                    // successMessage, but this is the failure branch.
                    var successMessage = responseObj["message"]?.Value<string>() ?? "出站失败";
                    for (int i = 0; i < m.Count; i++)
                    {
                        mesage[i] = successMessage;
                        mesResType[i] = MesResType.B;
                    }
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    res = true;
                    // When the reply has no message, each cell gets "出站成功". The local is named
                    // errorMessage, but this is the success branch. Per-cell rows in the reply are
                    // never read.
                    string errorMessage = responseObj["message"]?.Value<string>() ?? "出站成功";
                    for (int i = 0; i < m.Count; i++)
                    {
                        mesage[i] = errorMessage;
                        mesResType[i] = MesResType.D;
                    }
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                resJson = @"产品出站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品出站信息（组装）接口", ex);
            }
            return (res, mesage, mesResType);
        }

        /// <summary>
        /// Sends check-in and check-out for one cell in a single call. It returns the first reply
        /// row's outcome on success. On a failure reply only the log changes: res stays false, the
        /// message stays empty and the type stays at its starting D.
        /// </summary>
        public async Task<(bool res, string message, MesResType mesResType)> SingleCellInAndOutStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, BGearEntity m, int type, string materialLotCodeLocator)
        {
            bool res = false;
            string resJson = "";
            string mesage = "";
            MesResType mesResType = MesResType.D;
            try
            {
                var containerCodeAndIdentificationList = new JArray();
                var materialLotCodeList = new JArray();
                var identiftyList = new JArray();
                var container = new JObject();
                // This body differs from the single check-out in several ways. The caller's
                // materialLotCodeLocator goes into the material lot, ngMessage carries m.Remark,
                // ngCode is an empty string rather than an array, productType and completeQty are
                // empty, and type is the number 1.
                var materialLot = new JObject();
                materialLot.Add("materialLotCode", "");
                materialLot.Add("materialLotCodeLocator", materialLotCodeLocator);
                materialLotCodeList.Add(materialLot);
                var identifty = new JObject();
                identifty.Add("identification", m.BarCode);
                identifty.Add("qualityStatus", m.Result);
                identifty.Add("qrCode", "");
                identifty.Add("ngMessage", m.Remark);
                identifty.Add("ngCode", "");
                identifty.Add("materialLotList", materialLotCodeList);
                identiftyList.Add(identifty);
                container.Add("containerCode", "");
                container.Add("identiftyList", identiftyList);
                containerCodeAndIdentificationList.Add(container);
                var param = new JObject();
                param.Add("siteCode", siteCode);
                param.Add("lineCode", lineCode);
                param.Add("equipNum", equipNum);
                param.Add("materialCode", materialCode);
                param.Add("userName", userName);
                param.Add("productType", "");
                param.Add("completeQty", "");
                param.Add("type", 1);
                param.Add("containerCodeAndIdentificationList", containerCodeAndIdentificationList);
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(param);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                // The slow-call threshold is the same 1000 ms, with its own label text in the
                // MESTime log.
                if (outTime> 1000)
                {
                    LogHelper.Instance.WriteLog(string.Format("钢壳进出站PC<=>MES上传耗时:{0}ms,钢壳码:{1}", outTime, m.BarCode), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用进出站一体信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进出站一体信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, mesage, mesResType);
                }
                // Direct JsonConvert parsing: malformed JSON throws into the catch, which returns
                // type B.
                var res1 = JsonConvert.DeserializeObject<MesResponseOut>(result);
                if (res1.success)
                {
                    res = true;
                    // Only rows[0] decides the type and message; the barcode passed in is not
                    // compared with the row.
                    GetOutMesResType(res1, m.BarCode, ref mesage, ref mesResType);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用进出站一体信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进出站一体信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    var resData = res1 == null ? "" : result;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用进出站一体信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品进出站一体信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // An exception returns a fixed text with type B and res false.
                mesage = "产品进出站一体信息（组装）接口发生异常";
                mesResType = MesResType.B;
                resJson = @"产品进出站一体信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品进出站一体信息（组装）接口", ex);
            }
            return (res, mesage, mesResType);
        }

        /// <summary>
        /// Checks out a batch through the typed ManyCellOutStation model. Results are matched per
        /// barcode. Cells with no matching row, and every cell when the reply failed or was empty,
        /// keep "出站失败" and type B.
        /// </summary>
        public async Task<(bool res, List<string> mesMessage, List<MesResType> mesResType)> OutboundInformationsAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<BGearEntity> listBar)
        {
            bool res = false;
            string resJson = "";
            List<string> mesMessage = this.GetListString(listBar.Count, "出站失败");
            List<MesResType> mesResType = this.GetMesType(listBar.Count);
            try
            {
                // completeQty is the count as text, so three cells send "3". productType is fixed
                // to "OK" and type is 1.
                ManyCellOutStation model = new ManyCellOutStation
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    materialCode = materialCode,
                    userName = userName,
                    productType = "OK",
                    completeQty = listBar.Count.ToString(),
                    containerCode = "",
                    type = 1,
                    identiftyList = new List<identiftyList>()
                };
                for (int i = 0; i < listBar.Count; i++)
                {
                    // Each entity becomes one entry with its barcode and Result as text. The
                    // material lot list, ngCode list, qrCode and ngMessage are all sent empty.
                    model.identiftyList.Add(new identiftyList
                    {
                        identification = listBar[i].BarCode,
                        materialLotList = new List<string>(),
                        materialLotCode = "",
                        qualityStatus = listBar[i].Result.ToString(),
                        qrCode = "",
                        ngCode = new List<string>(),
                        ngMessage = "",
                    });
                }
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                long outTime = sw.ElapsedMilliseconds;
                if (outTime>1000)
                {
                    // The slow-call line joins every barcode with commas.
                    LogHelper.Instance.WriteLog(string.Format("预焊出站PC<=>MES上传耗时:{0}ms,电芯码:{1}", outTime, string.Join(",", listBar.Select(x => x.BarCode))), "MESTime");
                }
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, mesMessage, mesResType);
                }
                var res1 = JsonConvert.DeserializeObject<MesResponseOut>(result);
                if (res1 != null && res1.success)
                {
                    res = true;
                    // The list overload matches rows by barcode, so the replies may come in any
                    // order and may cover only some of the cells.
                    GetOutMesResType(res1, listBar, ref mesMessage, ref mesResType);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // A failed or null reply leaves every default in place and only writes the
                    // log.
                    var resData = res1 == null ? "" : result;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品出站信息（组装）接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品出站信息（组装）\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                resJson = @"产品出站信息（组装）接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品出站信息（组装）接口", ex);
            }
            return (res, mesMessage, mesResType);
        }

        /// <summary>
        /// 产品工艺参数上传。The result and message come from the reply's success and message.
        /// </summary>
        public async Task<(bool res, string message)> ProductProcessParamAsync(string url, string siteCode, string userName, string equipNum, string lineCode, string materialCode, MesUploadType unloadType, List<ProductProcessParam> productProcessParam)
        {
            // Sends process parameters for a product. There is no separate empty-reply branch:
            // parsing runs first, and the log is written afterwards in every case.
            bool res = false;
            string resJson = "";
            string message = "";
            try
            {
                // type is sent as the name of the MesUploadType member, not its number, and the
                // productProcessParam list is serialized as a nested array under that same key.
                var model = new { siteCode, lineCode, equipNum, materialCode, userName, type = unloadType.ToString(), productProcessParam };
                DateTime nowDate = DateTime.Now;
                string postcontent = JsonConvert.SerializeObject(model);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                // An empty or malformed reply gives null, and the method returns (false, "").
                var res1 = ReturnMesMsg<MesResponse>(result);
                if (res1 != null)
                {
                    res = res1.success;
                    message = res1.message;
                }
                // The log holds the raw reply, which is empty when MES sent nothing.
                resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品工艺参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品工艺参数\" + nowDate.ToString("HH") + ".txt", resJson);
            }
            catch (Exception ex)
            {
                // The returned message includes ex.Message, and res stays false.
                message = "产品工艺参数接口发生异常：" + ex.Message;
                resJson = @"产品工艺参数接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品工艺参数接口", ex);
            }
            return (res, message);
        }

        /// <summary>
        /// Uploads one cell's result parameters. The second item returned is the log record, or the
        /// exception text, rather than a MES message. Only MesUploadType.DD fills the payload; any
        /// other type sends the model with an empty payload string.
        /// </summary>
        public async Task<(bool res, string resJson)> ProducResultParamAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, BGearEntity m, MesUploadType unloadType, string insertTime)
        {
            bool res = false;
            string resJson = "";
            try
            {
                DateTime nowDate = DateTime.Now;
                // sNowDate keeps milliseconds and becomes the payload's recordDate.
                string sNowDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                ProductResultParameters model = new ProductResultParameters
                {
                    equipNum = equipNum,
                    type = unloadType.ToString(),
                    payload = "",
                };
                // This first timing covers only building the payload, which includes reading the
                // CSV in GetTagDataVOList. It is written to the general log before the HTTP call
                // is timed.
                Stopwatch sw = Stopwatch.StartNew();
                switch (unloadType)
                {
                    case MesUploadType.DD:
                        // The DD payload is for a single cell: qty is 1, the quality status is
                        // always "Y", collection is "JS", and carCode and containerCode are empty.
                        Payload1 payload1 = new Payload1
                        {
                            siteCode = siteCode,
                            lineCode = lineCode,
                            userName = userName,
                            materialCode = materialCode,
                            carCode = "",
                            collection = "JS",
                            recordDate = sNowDate,
                            qty = 1,
                            containerCode = "",
                            identification = new IdentificationListItem
                            {
                                identification = m.BarCode,
                                qualityStatus = "Y"
                            },
                            tagDataVOList = this.GetTagDataVOList(m, insertTime),
                        };
                        // The payload is serialized to a string and stored in the model, and then
                        // the model is serialized again. In the body the payload therefore appears
                        // as a quoted JSON string with escaped quotes, like
                        // "payload":"{\"siteCode\":…}", not as a nested object.
                        model.payload = JsonConvert.SerializeObject(payload1);
                        break;
                    default:
                        break;
                }
                sw.Stop();
                LogHelper.Instance.WriteLog($"GetTagDataVOList 耗时{sw.ElapsedMilliseconds}ms");
                var postcontent = JsonConvert.SerializeObject(model);
                postcontent = postcontent.TrimEnd(',');
                // Restart zeroes and starts the same Stopwatch, so the elapsed time in the log
                // covers the HTTP call only, not the payload build.
                sw.Restart();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品结果加工参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品结果加工参数\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns false, with the log record as the second item.
                    return (res, resJson);
                }
                var res1 = ReturnMesMsg<MesResponse>(result);
                if (!res1.success)
                {
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品结果加工参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品结果加工参数\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // Only on this branch does res become true. The log holds the raw reply
                    // re-serialized as an escaped string.
                    res = true;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品结果加工参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品结果加工参数\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from reading the CSV or from reflection in
                // GetTagDataVOList, end here. The second item is then the exception text.
                resJson = @"产品结果加工参数接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品结果加工参数接口", ex);
            }
            return (res, resJson);
        }

        /// <summary>
        /// Builds the tag list for one cell. It reads the collection-item CSV from the current
        /// directory on every call and adds one tag per valid row, then appends fixed tags for the
        /// collection time, remark, retest, cleaning device, result type, five defect checks, the
        /// housing dent check and the six-item summary. The file opens with FileShare.Read, so the
        /// open fails while another process holds it open for writing.
        /// </summary>
        private List<TagDataVOListItem> GetTagDataVOList(BGearEntity m, string insertTime)
        {
            List<TagDataVOListItem> TagDataVOListItems = new List<TagDataVOListItem>();
            string path = System.IO.Path.Combine(Environment.CurrentDirectory, "采集项目表.csv");
            // Encoding.Default is used to read the file, and its meaning depends on the runtime:
            // the system code page on .NET Framework, UTF-8 on .NET Core and later.
            using var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            using System.IO.StreamReader reader = new System.IO.StreamReader(fs, System.Text.Encoding.Default);
            // The first line is treated as a header and skipped. An empty file makes this ReadLine
            // return null and the loop body never run.
            reader.ReadLine();
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                // Splitting drops empty fields, so "T1,Voltage,电压" gives three fields, while
                // "T1,,电压" gives two. A remark containing a comma gives four.
                string[] arr = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // Only lines that split into exactly three fields become tags; all other lines are
                // skipped without notice. The columns are tag code, BGearEntity property name, and
                // remark.
                if (arr.Length == 3)
                {
                    // The second column must name a public instance property of BGearEntity. A
                    // name that is not found makes GetProperty return null, and this line throws,
                    // which aborts the whole upload in the caller's catch.
                    var value = m.GetType().GetProperty(arr[1]).GetValue(m, null);
                    // A null property value is sent as "0". Other values use ToString(), so dates
                    // and decimals follow the current culture. Each tag reads its own DateTime.Now
                    // for tagTime.
                    TagDataVOListItems.Add(new TagDataVOListItem
                    {
                        tagCode = arr[0],
                        tagValue = value == null ? "0" : value.ToString(),
                        tagTime = DateTime.Now.ToString(),
                        tagCalculateResult = "Y",
                        tagRemark = arr[2]
                    });
                }
            }
            // 需额外添加的
            //负正形貌
            var r1 = m.CCDBottomFillet25DInspectionResult;
            // r1 is the raw fillet result, compared with "OK" below. r2 to r6 come from Judge,
            // which looks for a fixed code in each reason text. r2 and r3 look for the same code
            // in two different reason fields.
            var r2 = Judge(m.CCDNegativeTerminalWeldingZone2DInspectionNGReasons, "UI21301");
            var r3 = Judge(m.CCDTerminalPost2DInspectionNGReasons, "UI21301");
            var r4 = Judge(m.CCDPositiveTerminaJYQ2DInspectionNGReasons, "UI15301");
            var r5 = Judge(m.CCDNegativeTerminaJYQ2DInspectionNGReasons, "UI15302");
            var r6 = Judge(m.CCDCoverPlate2DInspectionNGReasons, "UI298");
            // a6 starts as NG and changes only when every check passes. An r1 that is null, "ok"
            // in lower case, or any text other than exactly "OK" keeps the summary NG.
            var a6 = "NG";
            // The summary is OK only when all six checks are OK. Any single NG, or a missing
            // bottom fillet result, makes it NG.
            if (r1 == "OK" && r2 == "OK" && r3 == "OK" && r4 == "OK" && r5 == "OK" && r6 == "OK")
            {
                a6 = "OK";
            }
            //采集时间
            if (string.IsNullOrEmpty(insertTime))
            {
                // An empty or null insertTime is replaced by the current time as text. Otherwise
                // the caller's text is sent unchanged.
                TagDataVOListItems.Add(new TagDataVOListItem()
                {
                    tagCode = "FV_F020_RES_006",
                    tagValue = DateTime.Now.ToString(),
                    tagTime = DateTime.Now.ToString(),
                    tagCalculateResult = "Y",
                    tagRemark = "采集时间"
                });
            }
            else
            {
                TagDataVOListItems.Add(new TagDataVOListItem()
                {
                    tagCode = "FV_F020_RES_006",
                    tagValue = insertTime,
                    tagTime = DateTime.Now.ToString(),
                    tagCalculateResult = "Y",
                    tagRemark = "采集时间"
                });
            }
            //备注
            var remakProperty = m.GetType().GetProperty("Remark");
            // Remark is also read by reflection. When the property value is null the tag is sent
            // with an empty value rather than "0".
            var remakValue = remakProperty.GetValue(m, null);
            string resValue = string.Empty;
            if (remakValue != null)
            {
                resValue = remakValue.ToString();
                // Text longer than 100 characters is cut to its first 100.
                resValue = resValue.Length > 100 ? resValue.Substring(0, 100) : resValue;
            }
            // The remark tag is always added, after the collection-time tag.
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_033",
                tagValue = resValue,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "备注"
            });
            // The two retest tags are added only when Futou is above zero. The retest result
            // carries m.Result, and the retest reason is always sent empty.
            if (m.Futou > 0)
            {
                TagDataVOListItems.Add(new TagDataVOListItem()
                {
                    tagCode = "FV_F020_RES_007",
                    tagValue = m.Result,
                    tagTime = DateTime.Now.ToString(),
                    tagCalculateResult = "Y",
                    tagRemark = "复测结果"
                });
                TagDataVOListItems.Add(new TagDataVOListItem()
                {
                    tagCode = "FV_F020_RES_008",
                    tagValue = "",
                    tagTime = DateTime.Now.ToString(),
                    tagCalculateResult = "Y",
                    tagRemark = "复测NG原因"
                });
            }
            //离子风清洁设备号
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_003",
                tagValue = "",
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "离子风清洁设备号"
            });
            //结果类型
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_002",
                tagValue = "",
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "结果类型"
            });

            // These five tags send the OK or NG values computed above. Each one matches a single
            // reason field and code.
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_052",
                tagValue = r2,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "负极焊接区划伤"
            });
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_053",
                tagValue = r3,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "极柱划伤"
            });
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_054",
                tagValue = r4,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "正极端子绝缘圈残缺"
            });
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_055",
                tagValue = r5,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "负极绝缘圈变形"
            });
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_056",
                tagValue = r6,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "盖板生锈"
            });
            // The housing dent check is judged here, at the point the tag is built, and is not one
            // of the six inputs to the a6 summary.
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_057",
                tagValue = Judge(m.CCDCylindricalSurface25DInspectionResult, "UI127"),
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "壳体凹坑"
            });
            // The summary tag is the last one added, carrying the a6 value from the six-way check.
            TagDataVOListItems.Add(new TagDataVOListItem()
            {
                tagCode = "FV_F020_RES_058",
                tagValue = a6,
                tagTime = DateTime.Now.ToString(),
                tagCalculateResult = "Y",
                tagRemark = "6项汇总结果"
            });
            // The list order is the CSV rows in file order, followed by the fixed tags in the
            // order they are added above.
            return TagDataVOListItems;
        }
        /// <summary>
        /// A code counts as NG when the reason text contains the given code. A null reason gives
        /// OK, because "null == true" is false.
        /// </summary>
        private string Judge(string reason, string code) => reason?.Contains(code) == true ? "NG" : "OK";


        /// <summary>
        /// The list overload sends one DD payload for several cells. qty is m.Count, the
        /// identification is m[0]'s barcode, and there is one tag per entity. An empty list throws
        /// at m[0] and ends in the catch with res false.
        /// </summary>
        public async Task<(bool res, string resJson)> ProducResultParamAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<BGearEntity> m, MesUploadType unloadType)
        {
            bool res = false;
            string resJson = "";
            try
            {
                DateTime nowDate = DateTime.Now;
                string sNowDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                ProductResultParameters model = new ProductResultParameters
                {
                    equipNum = equipNum,
                    type = unloadType.ToString(),
                    payload = "",
                };
                // This switch has no default case. As in the single overload, a type other than DD
                // sends an empty payload string.
                switch (unloadType)
                {
                    case MesUploadType.DD:
                        Payload1 payload1 = new Payload1
                        {
                            siteCode = siteCode,
                            lineCode = lineCode,
                            userName = userName,
                            materialCode = materialCode,
                            carCode = "",
                            collection = "JS",
                            recordDate = sNowDate,
                            qty = m.Count,
                            containerCode = "",
                            identification = new IdentificationListItem
                            {
                                identification = m[0].BarCode,
                                qualityStatus = "Y"
                            },
                            tagDataVOList = new List<TagDataVOListItem>()
                        };
                        // Every entity adds one tag with the same tag code. Its value is the
                        // entity's barcode and its time is the entity's own TestTime, not the
                        // current time.
                        foreach (var entity in m)
                        {
                            var tagData = new TagDataVOListItem
                            {
                                tagCode = "CSBYH_CODE_A",
                                tagValue = entity.BarCode,
                                tagTime = entity.TestTime,
                                tagCalculateResult = "Y",
                                tagRemark = "A芯包条码"
                            };
                            payload1.tagDataVOList.Add(tagData);
                        }
                        // As in the single-cell overload, the payload is embedded as an escaped
                        // JSON string inside the outer body.
                        model.payload = JsonConvert.SerializeObject(payload1);
                        break;
                }
                string postcontent = JsonConvert.SerializeObject(model);
                // Only the HTTP call is timed here. This overload does not time or log the payload
                // build.
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品结果加工参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品结果加工参数\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, resJson);
                }
                var res1 = ReturnMesMsg<MesResponse>(result);
                // When the reply parsed, a false success flag logs the re-serialized reply and
                // keeps res false.
                if (!res1.success)
                {
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品结果加工参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品结果加工参数\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    res = true;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用产品结果加工参数接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\产品结果加工参数\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                resJson = @"产品结果加工参数接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("产品结果加工参数接口", ex);
            }
            return (res, resJson);
        }

        /// <summary>
        /// Reports the equipment status code and fault codes. It returns the log record, or the
        /// exception text, as its second item.
        /// </summary>
        public async Task<(bool res, string resJson)> UploadEquStatusAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, string guid, string statusCode, List<FaultCodeList> faultCodes)
        {
            bool res = false;
            string resJson = "";
            try
            {
                DateTime nowDate = DateTime.Now;
                // sNowDate has second precision, and it is used for recordDate, uploadTime and the
                // first timestamp of the log line. The reply timestamp still carries milliseconds
                // from nowDate.
                string sNowDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss");
                var parameters = new EqpStatusParam
                {
                    siteCode = siteCode,
                    lineCode = lineCode,
                    equipNum = equipNum,
                    materialCode = materialCode,
                    userName = userName,
                    seatId = "",
                    recordDate = sNowDate,
                    statusCode = statusCode.ToString(),
                    uploadTime = sNowDate,
                    guid = guid,
                };
                // The fault list is sent as given. A null list is written as "faultCodeList":null
                // under Json.NET's default settings.
                parameters.faultCodeList = faultCodes;
                string postcontent = JsonConvert.SerializeObject(parameters);
                Stopwatch sw = Stopwatch.StartNew();
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{sNowDate}:调用设备运行状态接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备运行状态\" + nowDate.ToString("HH") + ".txt", resJson);
                    return (res, resJson);
                }
                // ReturnMesMsg yields null for a malformed reply instead of throwing.
                var res1 = ReturnMesMsg<MesResponse>(result);
                if (!res1.success)
                {
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    resJson = $"{sNowDate}:调用设备运行状态接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备运行状态\" + nowDate.ToString("HH") + ".txt", resJson);
                }
                else
                {
                    // res is true only on this branch. The returned text is the log record holding
                    // the escaped raw reply.
                    res = true;
                    resJson = $"{sNowDate}:调用设备运行状态接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备运行状态\" + nowDate.ToString("HH") + ".txt", resJson);
                }
            }
            catch (Exception ex)
            {
                resJson = @"设备运行状态接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("设备运行状态接口", ex);
            }
            return (res, resJson);
        }

        /// <summary>
        /// Uploads the equipment's alarm records. It returns MES's message rather than the log
        /// record, and it also writes progress lines to the console.
        /// </summary>
        public async Task<(bool res, string mesage)> UploadEquAlarmAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<AlarmData> alarmObj, string guid)
        {
            bool res = false;
            string resJson = "";
            string mesage = "";

            try
            {
                DateTime nowDate = DateTime.Now;
                // An empty list sends nothing, writes no hour log and returns (false, ""). A null
                // list throws at Count and is caught.
                if (alarmObj.Count > 0)
                {
                    Console.WriteLine($"{nowDate}: 开始处理报警数据，数量：{alarmObj.Count}");

                    UploadAlarmParam model = new UploadAlarmParam
                    {
                        siteCode = siteCode,
                        lineCode = lineCode,
                        equipNum = equipNum,
                        materialCode = materialCode,
                        userName = userName,
                        recordDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss"),
                        guid = guid,
                        seatId = "",
                    };
                    model.alarmLineList = new List<AlarmLineListItem>();

                    for (int i = 0; i < alarmObj.Count; i++)
                    {
                        // Each alarm becomes one line. Start and end times go through
                        // Convert.ToString, so their format follows the current culture, and
                        // AlarmCode is sent as faultCode.
                        AlarmLineListItem alarmList = new AlarmLineListItem
                        {
                            alarmEndTime = Convert.ToString(alarmObj[i].EndTime),

                            alarmType = alarmObj[i].AlarmType,
                            alarmName = alarmObj[i].AlarmContent,
                            alarmStartTime = Convert.ToString(alarmObj[i].StartTime),
                            faultCode = alarmObj[i].AlarmCode

                        };
                        model.alarmLineList.Add(alarmList);
                        Console.WriteLine($"{nowDate}: 添加报警数据 - 报警类型：{alarmObj[i].AlarmType}, 报警内容：{alarmObj[i].AlarmContent}");
                    }

                    string postcontent = JsonConvert.SerializeObject(model);
                    Console.WriteLine($"{nowDate}: 请求数据已序列化：{postcontent}");

                    Stopwatch sw = Stopwatch.StartNew();
                    Console.WriteLine($"{nowDate}: 开始调用设备报警信息接口");

                    string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                    sw.Stop();
                    Console.WriteLine($"{nowDate}: 接口调用完成，耗时：{sw.ElapsedMilliseconds}ms");

                    if (string.IsNullOrEmpty(result))
                    {
                        resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备报警信息接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                        // The interpolated path with format specifiers gives the same day folder
                        // and hour file as the concatenated paths used elsewhere.
                        TxtHelper.WriteTxt($@"D:\APILog\Logs\MesLogs\{nowDate:yyyyMMdd}\报警信息\{nowDate:HH}.txt", resJson);
                        Console.WriteLine($"{nowDate}: 接口返回结果为空");
                        return (res, mesage);
                    }

                    // ReturnMesMsg yields null for a malformed reply instead of throwing.
                    var res1 = ReturnMesMsg<MesResponse>(result);
                    if (!res1.success)
                    {
                        var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                        // On failure the returned message is the reply's own text.
                        mesage = res1.message;
                        resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备报警信息接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                        TxtHelper.WriteTxt($@"D:\APILog\Logs\MesLogs\{nowDate:yyyyMMdd}\报警信息\{nowDate:HH}.txt", resJson);
                        Console.WriteLine($"{nowDate}: 接口调用失败，消息：{mesage}");
                    }
                    else
                    {
                        res = true;
                        // On success the message is also the reply's text, which may be empty.
                        mesage = res1.message;
                        resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备报警信息接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                        TxtHelper.WriteTxt($@"D:\APILog\Logs\MesLogs\{nowDate:yyyyMMdd}\报警信息\{nowDate:HH}.txt", resJson);
                        Console.WriteLine($"{nowDate}: 接口调用成功，消息：{mesage}");
                    }
                }
                else
                {
                    Console.WriteLine($"{nowDate}: 报警数据为空，无需处理");
                }
            }
            catch (Exception ex)
            {
                // After an exception the returned message stays empty. The details go to LogHelper
                // and the console only.
                resJson = @"调用设备报警信息接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("调用设备报警信息接口", ex);
                Console.WriteLine($"{DateTime.Now}: 发生异常：{ex.Message}");
            }
            return (res, mesage);
        }

        /// <summary>
        /// Uploads the energy meter readings. The body is just the wattrs list serialized as a JSON
        /// array. On every path without an exception the message item is the full log record,
        /// including the request and reply.
        /// </summary>
        public async Task<(bool res, string mesage)> UploadEquEnergyAsync(string url, string siteCode, string lineCode, string equipNum, string userName, List<string> electricMeterNum, List<WattrMeter> wattrs)
        {
            bool res = false;
            string mesage = "";
            try
            {
                DateTime nowDate = DateTime.Now;
                Console.WriteLine($"{nowDate}: 开始处理设备能耗数据");
                // A null wattrs list serializes as the JSON literal null and is still sent.
                string postcontent = JsonConvert.SerializeObject(wattrs);
                Console.WriteLine($"{nowDate}: 请求数据已序列化：{postcontent}");
                Stopwatch sw = Stopwatch.StartNew();
                Console.WriteLine($"{nowDate}: 开始调用设备能耗信息接口");
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                Console.WriteLine($"{nowDate}: 接口调用完成，耗时：{sw.ElapsedMilliseconds}ms");
                if (string.IsNullOrEmpty(result))
                {
                    // An empty reply stores the log record as the message and returns false.
                    mesage = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备能耗信息接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备能耗信息\" + nowDate.ToString("HH") + ".txt", mesage);
                    Console.WriteLine($"{nowDate}: 接口返回结果为空");
                    return (res, mesage);
                }
                var res1 = ReturnMesMsg<MesResponse>(result);
                if (!res1.success)
                {
                    // The failure record holds the parsed reply serialized again.
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    mesage = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备能耗信息接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备能耗信息\" + nowDate.ToString("HH") + ".txt", mesage);
                    Console.WriteLine($"{nowDate}: 接口调用失败，返回结果：{resData}");
                }
                else
                {
                    res = true;
                    mesage = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用设备能耗信息接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\设备能耗信息\" + nowDate.ToString("HH") + ".txt", mesage);
                    Console.WriteLine($"{nowDate}: 接口调用成功，返回结果：{result}");
                }
            }
            catch (Exception ex)
            {
                // An exception sets the message to the exception text, replacing any log record.
                mesage = @"调用设备能耗信息接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("调用设备能耗信息接口", ex);
                Console.WriteLine($"{DateTime.Now}: 发生异常：{ex.Message}");
            }
            return (res, mesage);
        }

        /// <summary>
        /// Uploads air-speed readings, one entry per value. The reading at index i is paired with
        /// the meter number at the same index. Empty or null data returns at once with a fixed
        /// message, without any request or log file.
        /// </summary>
        public async Task<(bool res, string mesage)> UploadDeviceCollectDataAsync(string url, string equipNum, List<string> antiDustAirSpeedNum, List<float> collectData)
        {
            bool res = false;
            string resJson = "";
            string mesage = "";
            try
            {
                if (collectData == null || collectData.Count == 0)
                {
                    mesage = "采集数据为空，无需处理";
                    Console.WriteLine($"{DateTime.Now}: {mesage}");
                    return (res, mesage);
                }
                DateTime nowDate = DateTime.Now;
                Console.WriteLine($"{nowDate}: 开始处理风速仪数据");
                // collect_time is whole Unix seconds from GetUnixTimestamp, which is based on UTC,
                // while nowDate used for logging is local time.
                UploadDeviceCollectData uploadDevice = new UploadDeviceCollectData
                {
                    appid = "YOUR_APP_ID",
                    device_code = equipNum,
                    collect_time = GetUnixTimestamp(),
                };
                List<Collect_code_value_list> list = new List<Collect_code_value_list>();
                for (int i = 0; i < collectData.Count; i++)
                {
                    // antiDustAirSpeedNum must have at least as many entries as collectData. A
                    // shorter list throws ArgumentOutOfRangeException here, which is caught, and
                    // the method returns (false, ""). target_code is the same for every entry.
                    Collect_code_value_list codeValue = new Collect_code_value_list
                    {
                        target_code = 5,
                        target_value = collectData[i].ToString(),
                        target_value_tag = antiDustAirSpeedNum[i],
                    };
                    list.Add(codeValue);
                    Console.WriteLine($"{nowDate}: 添加采集数据 - 风速仪编号：{antiDustAirSpeedNum[i]}, 采集值：{collectData[i]}");
                }
                uploadDevice.collect_code_value_list = list;
                string postcontent = JsonConvert.SerializeObject(uploadDevice);
                Console.WriteLine($"{nowDate}: 请求数据已序列化：{postcontent}");
                Stopwatch sw = Stopwatch.StartNew();
                Console.WriteLine($"{nowDate}: 开始调用风速接口");
                string result = await MESApiHelper.SendRequestStringAsync(url, System.Net.Http.HttpMethod.Post, postcontent);
                sw.Stop();
                Console.WriteLine($"{nowDate}: 接口调用完成，耗时：{sw.ElapsedMilliseconds}ms");
                if (string.IsNullOrEmpty(result))
                {
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用风速接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{result}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\风速信息\" + nowDate.ToString("HH") + ".txt", resJson);
                    // An empty reply returns a fixed text rather than the log record.
                    mesage = "接口返回结果为空";
                    Console.WriteLine($"{nowDate}: {mesage}");
                    return (res, mesage);
                }
                var res1 = ReturnMesMsg<MesResponse>(result);
                if (!res1.success)
                {
                    var resData = res1 == null ? "" : JsonConvert.SerializeObject(res1);
                    mesage = res1.message;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用风速接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{resData}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\风速信息\" + nowDate.ToString("HH") + ".txt", resJson);
                    Console.WriteLine($"{nowDate}: 接口调用失败，消息：{mesage}");
                }
                else
                {
                    res = true;
                    mesage = res1.message;
                    resJson = $"{nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}:调用风速接口:{url},请求数据为:{postcontent},\n{nowDate.AddMilliseconds(sw.ElapsedMilliseconds).ToString("yyyy-MM-dd HH:mm:ss.fff")}:接口耗时:{sw.ElapsedMilliseconds}ms,返回结果:{JsonConvert.SerializeObject(result)}";
                    TxtHelper.WriteTxt(@"D:\APILog\Logs\MesLogs\" + nowDate.ToString("yyyyMMdd") + @"\风速信息\" + nowDate.ToString("HH") + ".txt", resJson);
                    Console.WriteLine($"{nowDate}: 接口调用成功，消息：{mesage}");
                }
            }
            catch (Exception ex)
            {
                // After an exception the returned message stays empty. The details are in
                // LogHelper and the console.
                resJson = @"调用风速接口发生异常：" + ex.Message;
                LogHelper.Instance.WriteEX("调用风速接口", ex);
                Console.WriteLine($"{DateTime.Now}: 发生异常：{ex.Message}");
            }
            return (res, mesage);
        }
        /// <summary>
        /// Maps a single check-in reply to a type and message. success gives D with the fixed text,
        /// a null category gives B with the reply's message, A, B or C keep their letter with the
        /// reply's message, and any other letter gives UnKnow with the fixed failure text. A null
        /// reply leaves both ref values unchanged.
        /// </summary>
        private void GetInMesResType(MesResponseSingle res1, string BarCode, ref string MesMessage, ref MesResType mesResType)
        {
            if (res1 != null)
            {
                if (res1.success)
                {
                    mesResType = MesResType.D;
                    MesMessage = "MES进站成功 ";
                }
                else if (res1.category == null)
                {
                    mesResType = MesResType.B;
                    MesMessage = res1.message;
                }
                else
                {
                    // The null category is handled before this switch. Switching on null would
                    // fall to default and give UnKnow, so without the earlier check a null
                    // category would be reported as UnKnow instead of B.
                    switch (res1.category)
                    {
                        case "A":
                            mesResType = MesResType.A;
                            MesMessage = res1.message;
                            break;
                        case "B":
                            mesResType = MesResType.B;
                            MesMessage = res1.message;
                            break;
                        case "C":
                            mesResType = MesResType.C;
                            MesMessage = res1.message;
                            break;
                        default:
                            mesResType = MesResType.UnKnow;
                            MesMessage = "MES进站失败 ";
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Maps batch check-in rows to positions in listBar by comparing every row with every
        /// barcode. A barcode with no row, or all barcodes when rows is null, keeps the caller's
        /// defaults.
        /// </summary>
        private void GetInMesResType(MesResponseIn res1, List<string> listBar, ref List<string> MesMessage, ref List<MesResType> mesResType)
        {
            if (res1 != null)
            {
                for (int i = 0; i < listBar.Count; i++)
                {
                    // rows?.Count ?? 0 turns a null rows list into zero iterations instead of an
                    // exception.
                    for (int j = 0; j < (res1.rows?.Count ?? 0); j++)
                    {
                        // The match is an exact, case-sensitive string comparison. When two rows
                        // carry the same barcode, the later row's result overwrites the earlier
                        // one, and a barcode listed twice in listBar gets the same row's result at
                        // both positions.
                        if (res1.rows[j].identification == listBar[i])
                        {
                            if (res1.rows[j].success)
                            {
                                mesResType[i] = MesResType.D;
                                MesMessage[i] = "MES进站成功 ";
                            }
                            else if (res1.rows[j].category == null)
                            {
                                mesResType[i] = MesResType.B;
                                MesMessage[i] = res1.rows[j].message;
                            }
                            else
                            {
                                switch (res1.rows[j].category)
                                {
                                    case "A":
                                        mesResType[i] = MesResType.A;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "B":
                                        mesResType[i] = MesResType.B;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "C":
                                        mesResType[i] = MesResType.C;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    default:
                                        mesResType[i] = MesResType.UnKnow;
                                        MesMessage[i] = "MES进站失败 ";
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares every reply row with every listBar entry, so the rows may cover only part of the
        /// barcodes sent, in any order. A matching row sets the cell code and maps
        /// category A, B or C. A null category gives B, and anything else gives UnKnow.
        /// </summary>
        private void GetInMesResType(MesResponseIn res1, List<string> listBar, ref List<string> MesMessage, ref List<MesResType> mesResType, ref List<string> cellCode)
        {
            // cellCode is set from the matched row's identification, which by the match equals
            // listBar[i]. A filled cellCode is therefore the barcode itself, and an empty one
            // means MES returned no row for it. For example, listBar [A,B] with a row for B only
            // gives cellCode ["", "B"].
            if (res1 != null)
            {
                for (int i = 0; i < listBar.Count; i++)
                {
                    for (int j = 0; j < (res1.rows?.Count ?? 0); j++)
                    {
                        if (res1.rows[j].identification == listBar[i])
                        {
                            cellCode[i] = res1.rows[j].identification;
                            if (res1.rows[j].success)
                            {
                                mesResType[i] = MesResType.D;
                                MesMessage[i] = "MES进站成功 ";
                            }
                            else if (res1.rows[j].category == null)
                            {
                                mesResType[i] = MesResType.B;
                                MesMessage[i] = res1.rows[j].message;
                            }
                            else
                            {
                                switch (res1.rows[j].category)
                                {
                                    case "A":
                                        mesResType[i] = MesResType.A;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "B":
                                        mesResType[i] = MesResType.B;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "C":
                                        mesResType[i] = MesResType.C;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    default:
                                        mesResType[i] = MesResType.UnKnow;
                                        MesMessage[i] = "MES进站失败 ";
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a check-out reply using only its first row. The BarCode argument is not compared
        /// with the row. The mapping is success to D, null category to B, A, B or C to the same
        /// letter, and anything else to UnKnow with the fixed failure text. Null rows leave the ref
        /// values unchanged.
        /// </summary>
        private void GetOutMesResType(MesResponseOut res1, string BarCode, ref string MesMessage, ref MesResType mesResType)
        {
            if (res1 != null && res1.rows != null)
            {
                if (res1.rows[0].success)
                {
                    mesResType = MesResType.D;
                    MesMessage = "MES出站成功 ";
                }
                else if (res1.rows[0].category == null)
                {
                    mesResType = MesResType.B;
                    MesMessage = res1.rows[0].message;
                }
                else
                {
                    switch (res1.rows[0].category)
                    {
                        case "A":
                            mesResType = MesResType.A;
                            MesMessage = res1.rows[0].message;
                            break;
                        case "B":
                            mesResType = MesResType.B;
                            MesMessage = res1.rows[0].message;
                            break;
                        case "C":
                            mesResType = MesResType.C;
                            MesMessage = res1.rows[0].message;
                            break;
                        default:
                            mesResType = MesResType.UnKnow;
                            MesMessage = "MES出站失败 ";
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Compares every reply row with every input entry, whatever total the reply gives.
        /// </summary>
        private void GetManyOutMesResType(MesResponseOut res1, List<BGearEntity> m, ref List<string> MesMessage, ref List<MesResType> mesResType)
        {
            // Within each match the mapping is the same as for single rows: a successful row gives
            // D with the fixed text, a null category gives B, A, B or C keep their letter, and
            // other letters give UnKnow. Unmatched cells keep their defaults, and for duplicate
            // rows the last match wins.
            if (res1 != null)
            {
                for (int i = 0; i < m.Count; i++)
                {
                    for (int j = 0; j < (res1.rows?.Count ?? 0); j++)
                    {
                        if (res1.rows[j].identification == m[i].BarCode)
                        {
                            if (res1.rows[j].success)
                            {
                                mesResType[i] = MesResType.D;
                                MesMessage[i] = "MES出站成功 ";
                            }
                            else if (res1.rows[j].category == null)
                            {
                                mesResType[i] = MesResType.B;
                                MesMessage[i] = res1.rows[j].message;
                            }
                            else
                            {
                                switch (res1.rows[j].category)
                                {
                                    case "A":
                                        mesResType[i] = MesResType.A;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "B":
                                        mesResType[i] = MesResType.B;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "C":
                                        mesResType[i] = MesResType.C;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    default:
                                        mesResType[i] = MesResType.UnKnow;
                                        MesMessage[i] = "MES出站失败 ";
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// MesResponse has no category, so only two outcomes exist: success gives D with the fixed
        /// check-out text, and failure gives B with the reply's message. A null reply changes
        /// nothing.
        /// </summary>
        private void GetOutMesResType(MesResponse res1, string BarCode, ref string MesMessage, ref MesResType mesResType)
        {
            if (res1 != null)
            {
                if (res1.success)
                {
                    mesResType = MesResType.D;
                    MesMessage = "MES出站成功 ";
                }
                else
                {
                    mesResType = MesResType.B;
                    MesMessage = res1.message;
                }
            }
        }
        /// <summary>
        /// Walks the whole input list and every reply row, so reply rows may come in any
        /// order. Rows whose barcode matches no input entry are ignored.
        /// </summary>
        private void GetOutMesResType(MesResponseOut res1, List<BGearEntity> list, ref List<string> MesMessage, ref List<MesResType> mesResType)
        {
            // The mapping per row is D for success, B for a null category, the letter for A, B or
            // C, and UnKnow otherwise. A later row with the same barcode overwrites an earlier
            // one, and cells without a row keep the caller's defaults.
            if (res1 != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    for (int j = 0; j < (res1.rows?.Count ?? 0); j++)
                    {
                        if (res1.rows[j].identification == list[i].BarCode)
                        {
                            if (res1.rows[j].success)
                            {
                                mesResType[i] = MesResType.D;
                                MesMessage[i] = "MES出站成功 ";
                            }
                            else if (res1.rows[j].category == null)
                            {
                                mesResType[i] = MesResType.B;
                                MesMessage[i] = res1.rows[j].message;
                            }
                            else
                            {
                                switch (res1.rows[j].category)
                                {
                                    case "A":
                                        mesResType[i] = MesResType.A;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "B":
                                        mesResType[i] = MesResType.B;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    case "C":
                                        mesResType[i] = MesResType.C;
                                        MesMessage[i] = res1.rows[j].message;
                                        break;
                                    default:
                                        mesResType[i] = MesResType.UnKnow;
                                        MesMessage[i] = "MES出站失败 ";
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 对Json反序列化，返回指定实体类
        /// </summary>
        /// <param name="ret">传入到参数字符串</param>
        /// <returns>实体类，解析失败时返回默认值</returns>
        private T ReturnMesMsg<T>(string ret)
        {
            // Every exception from the parser is swallowed, including type mismatches such as text
            // where a boolean is expected. For reference types default(T) is null, which is why
            // callers check the result for null rather than catching.
            try
            {
                return JsonConvert.DeserializeObject<T>(ret);
            }
            catch (Exception)
            {

                return default(T);
            }
        }
        /// <summary>
        /// Builds a list of Num entries, all B, used as the failure defaults for batch results. Num
        /// 3 gives [B, B, B]; zero or a negative Num gives an empty list.
        /// </summary>
        public List<MesResType> GetMesType(int Num)
        {
            List<MesResType> MesResTypes = new List<MesResType>();
            for (int i = 0; i < Num; i++)
            {
                MesResTypes.Add(MesResType.B);
            }
            return MesResTypes;
        }
        /// <summary>
        /// Builds a list of Num copies of str. Every entry refers to the same string, so replacing
        /// one entry does not change the others. Zero or a negative Num gives an empty list.
        /// </summary>
        public List<string> GetListString(int Num, string str)
        {
            List<string> Strs = new List<string>();
            for (int i = 0; i < Num; i++)
            {
                Strs.Add(str);
            }
            return Strs;
        }
        /// <summary>
        /// 获取时间戳（当前时间距离1970年1月1日0时0分0秒的秒数）
        /// </summary>
        /// <returns></returns>
        public static long GetUnixTimestamp()
        {
            // The local time is converted to UTC, the constant tick count of the starting instant
            // is subtracted, and the result is divided by TicksPerSecond, which is 10,000,000.
            // Integer division drops the fraction, so 25,999,999 ticks past that instant give 2
            // seconds.
            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.ToUniversalTime();
            return (dateTime.Ticks - 621355968000000000L) / TimeSpan.TicksPerSecond;//秒
        }
    }
}
