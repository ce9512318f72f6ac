// Stands in for the factory's MES server, which can't be had here. It is not that server: it answers
// the paths that CyleRa.MES calls, on 127.0.0.1 only, and computes every reply from the request and a
// small state kept in memory (seeded below).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MesStub
{
    public class MesServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        // 种子数据
        private readonly Dictionary<string, string> _apps = new Dictionary<string, string> { ["line01"] = "key01" };
        private readonly Dictionary<string, (string passWord, string permissionLevel)> _users = new Dictionary<string, (string, string)>
        {
            ["op01"] = ("123456", "2"),
            ["admin"] = ("admin888", "9"),
        };
        private readonly Dictionary<string, string> _cards = new Dictionary<string, string> { ["CARD0001"] = "op01" };
        private readonly Dictionary<string, JArray> _params = new Dictionary<string, JArray>
        {
            ["M001"] = new JArray(Group("G01", "卷绕参数", Tag("T001", "卷绕张力", "N", "12", "10", "14"), Tag("T002", "卷绕速度", "m/min", "60", "50", "70"))),
        };
        private readonly HashSet<string> _held = new HashSet<string> { "HOLD0001" };
        private readonly Dictionary<string, JObject[]> _lots = new Dictionary<string, JObject[]>
        {
            ["RM001"] = new[] { Lot("LOT0001", "RM001", "正极极片", 500), Lot("LOT0002", "RM001", "正极极片", 300) },
        };
        private readonly Dictionary<string, decimal> _ocv = new Dictionary<string, decimal> { ["SN0001"] = 3.2851m, ["SN0002"] = 3.2867m };

        // 运行状态
        private readonly HashSet<string> _tokens = new HashSet<string>();
        // 电芯状态: IN 表示已进站，出站后为质量状态(OK/NG)
        private readonly Dictionary<string, string> _cells = new Dictionary<string, string>();

        public string BaseUrl { get; }

        public MesServer(int port)
        {
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            int status = 200;
            JToken reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string auth = context.Request.Headers["Authorization"] ?? "";
                bool authorized;
                lock (_lock)
                {
                    authorized = auth.StartsWith("Bearer ") && _tokens.Contains(auth.Substring(7));
                }
                if (path != "/api/oauth/token" && !authorized)
                {
                    status = 401;
                    reply = Fail("未授权的请求");
                }
                else
                {
                    JToken request = JToken.Parse(body);
                    lock (_lock)
                    {
                        reply = Route(path, request);
                    }
                    if (reply == null)
                    {
                        status = 404;
                        reply = Fail("接口不存在: " + path);
                    }
                }
            }
            catch (Exception ex)
            {
                status = 400;
                reply = Fail("请求数据无效: " + ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JToken Route(string path, JToken request)
        {
            switch (path)
            {
                case "/api/oauth/token": return Token((JObject)request);
                case "/login": return Login((JObject)request);
                case "/param/get": return ParamGet((JObject)request);
                case "/param/change": return ParamChange((JObject)request);
                case "/in": return In((JObject)request);
                case "/out": return Out((JObject)request, true);
                case "/inout": return Out((JObject)request, false);
                case "/material": return Material((JObject)request);
                case "/result": return Result((JObject)request);
                case "/process": return Check(request["productProcessParam"] is JArray p && p.Count > 0, "工艺参数列表为空");
                case "/status": return Check(!string.IsNullOrEmpty((string)request["statusCode"]), "设备状态码为空");
                case "/alarm": return Check(request["alarmLineList"] is JArray a && a.Count > 0, "报警列表为空");
                case "/energy": return Energy((JArray)request);
                case "/collect": return Check(request["collect_code_value_list"] is JArray c && c.Count > 0, "采集数据为空");
                case "/ocv": return Ocv((JObject)request);
                case "/inspection": return Inspection((JObject)request);
                default: return null;
            }
        }

        private JObject Token(JObject request)
        {
            string appId = (string)request["AppId"];
            if (appId == null || !_apps.TryGetValue(appId, out string key) || key != (string)request["AppKey"])
            {
                return new JObject { ["Success"] = false, ["Token"] = null, ["Expire"] = 0, ["Message"] = "AppId或AppKey错误" };
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return new JObject { ["Success"] = true, ["Token"] = token, ["Expire"] = 7200, ["Message"] = null };
        }

        private JObject Login(JObject request)
        {
            string card = (string)request["userCardID"];
            string userName = (string)request["userName"];
            if (!string.IsNullOrEmpty(card))
            {
                if (!_cards.TryGetValue(card, out userName))
                {
                    return Fail("卡号不存在: " + card, "USER_CARD_NOT_FOUND");
                }
            }
            else if (userName == null || !_users.TryGetValue(userName, out var user) || user.passWord != (string)request["passWord"])
            {
                return Fail("用户名或密码错误", "USER_PASSWORD_ERROR");
            }
            var row = new JObject { ["username"] = userName, ["permissionLevel"] = _users[userName].permissionLevel };
            return Rows(true, null, new JArray(row));
        }

        private JObject ParamGet(JObject request)
        {
            string materialCode = (string)request["materialCode"];
            if (materialCode == null || !_params.TryGetValue(materialCode, out JArray groups))
            {
                return Fail("物料没有参数设定: " + materialCode);
            }
            return Rows(true, null, (JArray)groups.DeepClone());
        }

        private JObject ParamChange(JObject request)
        {
            string materialCode = (string)request["materialCode"];
            if (materialCode == null || !_params.TryGetValue(materialCode, out JArray groups))
            {
                return Fail("物料没有参数设定: " + materialCode);
            }
            var items = request["tagList"] as JArray;
            if (items == null || items.Count == 0)
            {
                return Fail("变更项为空");
            }
            var tags = groups.SelectMany(g => g["tagList"]).Cast<JObject>().ToList();
            var changes = new List<(JObject tag, JToken item)>();
            foreach (JToken item in items)
            {
                JObject tag = tags.FirstOrDefault(t => (string)t["tagCode"] == (string)item["tagCode"]);
                if (tag == null)
                {
                    return Fail("参数不存在: " + (string)item["tagCode"]);
                }
                changes.Add((tag, item));
            }
            foreach (var (tag, item) in changes)
            {
                tag["unit"] = item["unitAfter"];
                tag["standardValue"] = item["standardValueAfter"];
                tag["trueValue"] = item["trueValueAfter"];
                tag["falseValue"] = item["falseValueAfter"];
                tag["minValue"] = (string)item["minValueAfter"];
                tag["maxValue"] = (string)item["maxValueAfter"];
            }
            return Check(true, null);
        }

        /// <summary>
        /// 进站规则: 已进站为C，上站出站NG为B，冻结电芯为A，否则可进站(返回null)
        /// </summary>
        private (string category, string message) InVerdict(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return ("B", "电芯码为空");
            }
            if (_cells.TryGetValue(id, out string state))
            {
                if (state == "IN")
                {
                    return ("C", id + "已进站，请勿重复进站");
                }
                if (state == "NG")
                {
                    return ("B", id + "出站结果为NG，不能进站");
                }
            }
            if (_held.Contains(id))
            {
                return ("A", id + "已被冻结，请停线处理");
            }
            return (null, null);
        }

        private JObject In(JObject request)
        {
            if (request["identificationList"] is JArray list)
            {
                var ids = list.Select(t => (string)t).ToList();
                var rows = new JArray();
                foreach (string id in ids)
                {
                    var (category, message) = InVerdict(id);
                    rows.Add(new JObject { ["identification"] = id, ["success"] = category == null, ["category"] = category, ["message"] = message, ["moveInErrorInfo"] = message });
                }
                int failed = rows.Count(r => !(bool)r["success"]);
                if (failed == 0)
                {
                    ids.ForEach(id => _cells[id] = "IN");
                }
                return Rows(failed == 0, failed == 0 ? null : $"{failed}个电芯进站失败，详情看rows", rows);
            }
            string identification = (string)request["identification"];
            var verdict = InVerdict(identification);
            if (verdict.category == null)
            {
                _cells[identification] = "IN";
            }
            return new JObject { ["success"] = verdict.category == null, ["category"] = verdict.category, ["message"] = verdict.message };
        }

        /// <summary>
        /// 出站与进出站一体: 接受三种请求结构，记录每个电芯的质量状态，带NG代码的电芯记为NG
        /// </summary>
        private JObject Out(JObject request, bool needIn)
        {
            var cells = new List<JToken>();
            if (request["containerCodeAndIdentificationList"] is JArray containers)
            {
                cells.AddRange(containers.SelectMany(c => c["identiftyList"]));
            }
            else if (request["assembleLineList"] is JArray assembleLines)
            {
                cells.AddRange(assembleLines);
            }
            else if (request["identiftyList"] is JArray identifties)
            {
                cells.AddRange(identifties);
            }
            if (cells.Count == 0)
            {
                return Fail("出站电芯为空");
            }
            var rows = new JArray();
            foreach (JToken cell in cells)
            {
                string id = (string)cell["identification"];
                string message = null;
                if (string.IsNullOrEmpty(id))
                {
                    message = "电芯码为空";
                }
                else if (needIn && (!_cells.TryGetValue(id, out string state) || state != "IN"))
                {
                    message = id + "未进站，不能出站";
                }
                rows.Add(new JObject { ["identification"] = id, ["success"] = message == null, ["category"] = message == null ? null : "B", ["message"] = message });
            }
            int failed = rows.Count(r => !(bool)r["success"]);
            if (failed == 0)
            {
                foreach (JToken cell in cells)
                {
                    JToken ngCode = cell["ngCode"];
                    var codes = ngCode is JArray array ? array.Select(t => (string)t) : new[] { (string)ngCode };
                    _cells[(string)cell["identification"]] = codes.Any(c => !string.IsNullOrEmpty(c)) ? "NG" : (string)cell["qualityStatus"] ?? "";
                }
            }
            return Rows(failed == 0, failed == 0 ? null : $"{failed}个电芯出站失败，详情看rows", rows);
        }

        private JObject Material(JObject request)
        {
            string materialCode = (string)request["materialCode"];
            _lots.TryGetValue(materialCode ?? "", out JObject[] lots);
            var rows = new JArray();
            foreach (JToken code in request["materialLotCodeList"] as JArray ?? new JArray())
            {
                JObject lot = lots?.FirstOrDefault(l => (string)l["materialLotCode"] == (string)code);
                if (lot == null)
                {
                    return Fail($"批次{code}不属于物料{materialCode}");
                }
                rows.Add(lot.DeepClone());
            }
            return rows.Count == 0 ? Fail("批次列表为空") : Rows(true, null, rows);
        }

        private JObject Result(JObject request)
        {
            string type = (string)request["type"];
            if (type != "DZ" && type != "ZZ" && type != "DD")
            {
                return Fail("未知的上传类型: " + type);
            }
            if (type != "DD")
            {
                return Check(true, null);
            }
            JObject payload;
            try
            {
                payload = JObject.Parse((string)request["payload"] ?? "");
            }
            catch (JsonException)
            {
                return Fail("payload不是有效的JSON");
            }
            string identification = (string)payload["identification"]?["identification"];
            var tags = payload["tagDataVOList"] as JArray;
            if (string.IsNullOrEmpty(identification) || tags == null || tags.Count == 0)
            {
                return Fail("payload缺少电芯码或采集项");
            }
            return new JObject { ["code"] = null, ["message"] = $"{identification}收到{tags.Count}个采集项", ["success"] = true };
        }

        private JObject Energy(JArray meters)
        {
            if (meters.Count == 0)
            {
                return Fail("电表数据为空");
            }
            JToken missing = meters.FirstOrDefault(m => m["accumulatedElectricity"] == null || m["accumulatedElectricity"].Type == JTokenType.Null);
            return Check(missing == null, $"电表{missing?["electricMeterNum"]}累计电量为空");
        }

        private JObject Ocv(JObject request)
        {
            var data = new JArray();
            foreach (JToken sn in request["StdSnList"] as JArray ?? new JArray())
            {
                if (_ocv.TryGetValue((string)sn, out decimal ocv))
                {
                    data.Add(new JObject { ["Sn"] = (string)sn, ["Ocv"] = ocv });
                }
            }
            return new JObject { ["Success"] = true, ["Message"] = null, ["Data"] = data };
        }

        private JObject Inspection(JObject request)
        {
            var snList = request["SnList"] as JArray;
            if (snList == null || snList.Count == 0)
            {
                return new JObject { ["Success"] = false, ["Message"] = "SN列表为空" };
            }
            return new JObject { ["Success"] = true, ["Message"] = $"已接收{snList.Count}个SN的检测结果" };
        }

        private static JObject Check(bool success, string failMessage)
        {
            return success ? new JObject { ["code"] = null, ["message"] = null, ["success"] = true } : Fail(failMessage);
        }

        private static JObject Fail(string message, string code = "ERROR")
        {
            return new JObject { ["code"] = code, ["message"] = message, ["success"] = false };
        }

        private static JObject Rows(bool success, string message, JArray rows)
        {
            return new JObject { ["code"] = null, ["message"] = message, ["success"] = success, ["rows"] = rows, ["total"] = rows.Count };
        }

        private static JObject Group(string code, string description, params JObject[] tags)
        {
            return new JObject { ["tagGroupCode"] = code, ["tagGroupDescription"] = description, ["tagList"] = new JArray(tags) };
        }

        private static JObject Tag(string code, string description, string unit, string standard, string min, string max)
        {
            return new JObject
            {
                ["tagCode"] = code, ["tagDescription"] = description, ["valueType"] = "NUMBER", ["unit"] = unit,
                ["standardValue"] = standard, ["trueValue"] = null, ["falseValue"] = null, ["minValue"] = min, ["maxValue"] = max, ["tagRemark"] = null,
            };
        }

        private static JObject Lot(string lotCode, string materialCode, string materialName, int qty)
        {
            return new JObject
            {
                ["materialLotCode"] = lotCode, ["materialCode"] = materialCode, ["materialName"] = materialName,
                ["qty"] = qty.ToString(), ["primaryUomQty"] = qty, ["lot"] = lotCode.Substring(3), ["sequence"] = 1,
            };
        }
    }
}
