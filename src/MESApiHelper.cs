/*
 * Wraps one shared HttpClient for JSON calls to an MES service that uses bearer-token
 * authentication. Initialize stores the app id, app key and token URL. Before each authenticated
 * request, the cached token and its expiry are checked, and a new token is fetched by an
 * unauthenticated POST when needed. SendRequestAsync serializes the body with Json.NET and parses
 * the reply into T, while SendRequestStringAsync sends a body that is already a string and returns
 * the raw text. Any non-success status throws HttpRequestException with the status and body.
 * Initialize has to run first, or the token request sends AppId and AppKey as null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyleRa.MES
{
    public static class MESApiHelper
    {
        /// <summary>
        /// Built once in the static constructor and reused by every request, so the 10-second
        /// timeout applies to all calls, including the token call.
        /// </summary>
        private static readonly HttpClient _httpClient;
        private static string _appId;
        private static string _appKey;
        private static string _token;
        /// <summary>
        /// Stored in local time. For example, a token received at 08:00 with Expire 7200 is treated
        /// as valid until 10:00.
        /// </summary>
        private static DateTime _tokenExpireTime;
        /// <summary>
        /// This initializer can use TOKEN_URL even though TOKEN_URL is declared below, because it
        /// is a const.
        /// </summary>
        private static string _tokenUrl = TOKEN_URL;


        private const string TOKEN_URL = "https://example.com/api/oauth/token";

        static MESApiHelper()
        {
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// The cached token is not cleared here, so a token obtained with earlier credentials stays
        /// in use until it expires.
        /// </summary>
        public static void Initialize(string appId, string appKey, string tokenUrl = TOKEN_URL)
        {
            _appId = appId;
            _appKey = appKey;
            _tokenUrl = tokenUrl;
        }
        /// <summary>
        /// 异步确保令牌有效
        /// </summary>
        /// <returns>异步任务</returns>
        private static async Task EnsureTokenValidAsync()
        {
            // Reaching the exact expiry instant counts as expired, so the token is refreshed at
            // that moment rather than sent once more.
            if (string.IsNullOrEmpty(_token) || DateTime.Now >= _tokenExpireTime)
            {
                await RefreshTokenAsync();
            }
        }
        /// <summary>
        /// 异步刷新令牌
        /// </summary>
        /// <returns>异步任务</returns>
        /// <exception cref="Exception">当获取 Token 失败</exception>
        private static async Task RefreshTokenAsync()
        {
            var tokenRequest = new
            {
                AppId = _appId,
                AppKey = _appKey
            };

            // requiresAuth is false so this call does not re-enter EnsureTokenValidAsync. The
            // anonymous object is sent as {"AppId":...,"AppKey":...}.
            var response = await SendRequestAsync<TokenResponse>(_tokenUrl, HttpMethod.Post, tokenRequest, false);
            // A non-2xx reply has already thrown HttpRequestException inside SendRequestAsync.
            // This branch covers a 2xx reply whose body parses to null or has Success false.
            if (response != null && response.Success)
            {
                _token = response.Token;
                // An Expire of 0 or less makes the token stale at once, so the next authenticated
                // call fetches another one.
                _tokenExpireTime = DateTime.Now.AddSeconds(response.Expire);
            }
            else
            {
                throw new Exception("获取 Token 失败");
            }
        }
        /// <summary>
        /// 发送请求并返回指定类型的结果
        /// </summary>
        /// <typeparam name="T">返回结果的类型</typeparam>
        /// <param name="url">请求的 URL</param>
        /// <param name="method">HTTP 请求方法</param>
        /// <param name="data">请求的数据对象</param>
        /// <param name="requiresAuth">是否需要认证</param>
        /// <returns>返回指定类型的结果</returns>
        /// <exception cref="HttpRequestException">当请求失败</exception>
        public static async Task<T> SendRequestAsync<T>(string url, HttpMethod method, object data = null, bool requiresAuth = true)
        {
            if (requiresAuth)
            {
                await EnsureTokenValidAsync();
            }

            using (var request = new HttpRequestMessage(method, url))
            {
                if (requiresAuth)
                {
                    request.Headers.Add("Authorization", "Bearer " + _token);
                }

                if (data != null)
                {
                    var json = JsonConvert.SerializeObject(data);
                    request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so the exception message can include
                // the server's error text.
                var content = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"请求失败: {response.StatusCode}, {content}");
                }

                // Json.NET matches property names case-insensitively by default, so camelCase JSON
                // still fills PascalCase properties such as Token and Expire.
                return JsonConvert.DeserializeObject<T>(content);
            }
        }
        /// <summary>
        /// 发送请求并返回字符串结果
        /// </summary>
        /// <param name="url">请求的 URL</param>
        /// <param name="method">HTTP 请求方法</param>
        /// <param name="data">请求的数据对象</param>
        /// <param name="requiresAuth">是否需要认证</param>
        /// <returns>返回字符串结果</returns>
        /// <exception cref="HttpRequestException">当请求失败</exception>
        public static async Task<string> SendRequestStringAsync(string url, HttpMethod method, object data = null, bool requiresAuth = true)
        {
            if (requiresAuth)
            {
                await EnsureTokenValidAsync();
            }

            using (var request = new HttpRequestMessage(method, url))
            {
                if (requiresAuth)
                {
                    request.Headers.Add("Authorization", "Bearer " + _token);
                }

                if (data != null)
                {
                    // data is sent as data.ToString(), not serialized, so callers must pass a JSON
                    // string.
                    request.Content = new StringContent(data.ToString(), System.Text.Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"请求失败: {response.StatusCode}, {content}");
                }

                return content;
            }
        }
        /// <summary>
        /// 异步获取OCV列表
        /// </summary>
        /// <param name="url">请求的 URL</param>
        /// <param name="warehouseCode">仓库代码</param>
        /// <param name="customerCode">客户代码</param>
        /// <param name="stdSnList">标准序列号列表</param>
        /// <returns>包含 OCV 列表的字符串</returns>
        public static async Task<string> GetOcvListAsync(string url, string warehouseCode, string customerCode, List<string> stdSnList)
        {
            var request = new
            {
                WarehouseCode = warehouseCode,
                CustomerCode = customerCode,
                StdSnList = stdSnList
            };

            // The anonymous request is serialized to JSON here, so the string handed over is what
            // SendRequestStringAsync sends.
            return await SendRequestStringAsync(url, HttpMethod.Post, JsonConvert.SerializeObject(request), true);
        }
        public static async Task<InspectionResponse> UploadInspectionResultAsync(string url, InspectionRequest request)
        {
            // A reply with a 2xx status but Success false is returned to the caller, not thrown.
            // Only HTTP failures and token failures raise exceptions.
            return await SendRequestAsync<InspectionResponse>(url, HttpMethod.Post, request, true);
        }
    }
    /// <summary>
    /// 表示获取令牌操作的响应
    /// </summary>
    public class TokenResponse
    {
        public bool Success { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// 令牌的有效秒数
        /// </summary>
        public int Expire { get; set; }
    }

    /// <summary>
    /// 表示检测结果上传请求
    /// </summary>
    public class InspectionRequest
    {
        public string WarehouseCode { get; set; }
        public string CustomerCode { get; set; }

        /// <summary>
        /// 序列号列表
        /// </summary>
        public List<string> SnList { get; set; }
    }
    /// <summary>
    /// Filled from the upload reply body by SendRequestAsync, so Message is only seen when the HTTP
    /// status was successful.
    /// </summary>
    public class InspectionResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
