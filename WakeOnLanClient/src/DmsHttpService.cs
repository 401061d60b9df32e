/*
 * Builds signed JSON requests to a backend gateway and turns their replies into typed results.
 * Each public method of DmsWebService fills a DmsWebHttpParams body and wraps its serialized text
 * in a fresh DmsHttpRequest. It then overwrites the module header, adds the method header and
 * computes an MD5 sign from those headers plus AppSecret. Finally it posts through its
 * WakeWebService and checks the status field. GetAreaId stores an area id in instance state, and
 * the other three calls send it back in the mdc-area header, so GetAreaId should run first. On
 * failure the reason is logged and the call yields null, or an empty area id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WakeOnLanClient
{
    /// <summary>
    /// 请求基本信息
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// Http请求头
        /// </summary>
        public Dictionary<string, string> HttpHeaders { get; set; }

        /// <summary>
        /// Http请求类型
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Http请求对象
        /// </summary>
        public string Params { get; set; }

    }

    /// <summary>
    /// dms.Http请求
    /// </summary>
    public class DmsHttpRequest : HttpRequest
    {
        /// <summary>
        /// Builds the default header set. The timestamp is read once, here, so each request carries
        /// the time it was built rather than the time it was sent, and that value is part of the
        /// signature.
        /// </summary>
        public DmsHttpRequest()
        {
            HttpHeaders = new Dictionary<string, string>()
            {
                {"module", "ifp-remotex-platform"},
                {"rpcType", "dubbo"},
                {"appKey", "ifp-remotex-platform"},
                {"timestamp", DateTime.UtcNow.GetTimestamp().ToString(CultureInfo.InvariantCulture)}
            };
            ContentType = "application/json";
        }
    }


    /// <summary>
    /// dms的网络接口
    /// </summary>
    public class DmsWebService
    {
        /// <summary>
        /// 接口域名
        /// </summary>
        public string Host
        {
            get { return _host; }
            set
            {
                _host = value;
                // Keeps the transport's target in step with this property, so changing Host
                // redirects every later request made by this service.
                _wakeService.Host = _host;
            }
        }



        /// <summary>
        /// Module replaces the default module header on every request and is part of the signed
        /// text. AppSecret is appended last to the signed string and is never sent as a header.
        /// </summary>
        public string Module { get; set; }
        public string AppSecret { get; set; }

        /// <summary>
        /// Each service owns its own WakeWebService wrapper, but all wrappers share one static
        /// HttpClient.
        /// </summary>
        private readonly WakeWebService _wakeService = new WakeWebService();

        /// <summary>
        /// Holds the area id returned by GetAreaId. It is empty until that call succeeds and is
        /// reset to empty when it fails; the other calls send it as the mdc-area header.
        /// </summary>
        private string _areaId = "";

        private string _host = "https://api-gb.dms.example";

        public DmsWebService()
        {
            // Pushes the default host into the transport, because the Host setter does not run for
            // the field initializer.
            _wakeService.Host = _host;
        }

        /// <summary>
        /// 调用后台接口 com.ifp.remote.platform.remote.service.api.api.UserAreaApiService的getArea
        /// </summary>
        /// <param name="email">管理员邮箱</param>
        public async Task GetAreaId(string email)
        {
            //构造请求
            DmsWebHttpParams body = new DmsWebHttpParams()
            {
                InterfaceName = "com.ifp.remote.platform.remote.service.api.api.UserAreaApiService",
                Method = "getArea",
                SuperParams = new List<object>()
                {
                    new Params<string>()
                    {
                        Type = "java.lang.String",
                        Value = email
                    }
                }
            };
            // GetSign serializes the body again and strips it, so the signed text comes from the
            // same object as Params, not from the Params string itself.
            DmsHttpRequest request = new DmsHttpRequest() {Params = body.ToString() };
            // The indexer overwrites the constructor's default module. This must happen before
            // GetSign, which reads this header.
            request.HttpHeaders["module"] = Module;
            // Add is safe here because the constructor never sets method, so the key cannot
            // collide.
            request.HttpHeaders.Add("method", body.Method);
            //获取签名
            var sign = GetSign(request,body);
            // sign is added only after it is computed from the other headers, and it is not itself
            // part of the signed string.
            request.HttpHeaders.Add("sign", sign);
            //发送请求
            DmsReponseData<string> result= (await _wakeService.PostAsync<HttpJsonResponse>(request)).SerialReponseToObject<string>();
            //检查数据
            if (result.Status!=1)
            {
                // Any status other than 1 counts as failure. That includes the -1 default left
                // when the reply has no status field.
                Sytazo.IO.Log.Fatal("调用后台接口getAreaId失败:"+result.ErrorMessage);
                // Clearing the stored id means later calls send an empty mdc-area header rather
                // than a stale one.
                _areaId = "";
                return ;
            }
            _areaId = result.Data;
        }
        /// <summary>
        /// 调用后台接口com.ifp.remote.platform.remote.service.api.api.UserAreaApiService的getWakeIotAddress
        /// </summary>
        public async Task<IoTConfig> GetWakeIotAddress()
        {
            //构造请求
            DmsWebHttpParams body = new DmsWebHttpParams()
            {
                InterfaceName = "com.ifp.remote.platform.remote.service.api.api.UserAreaApiService",
                Method = "getWakeIotAddress",
            };
            DmsHttpRequest request = new DmsHttpRequest() {Params = body.ToString()};
            request.HttpHeaders["module"] = Module;
            request.HttpHeaders.Add("method", body.Method);
            // Unlike GetAreaId, this call is scoped to the area found earlier through the mdc-area
            // header.
            request.HttpHeaders.Add("mdc-area",_areaId);
            //获取签名
            var sign = GetSign(request, body);
            request.HttpHeaders.Add("sign", sign);
            //发送请求
            DmsReponseData<IoTConfig> result = (await _wakeService.PostAsync<HttpJsonResponse>(request)).SerialReponseToObject<IoTConfig>();
            //检查数据
            if (result.Status != 1)
            {
                Sytazo.IO.Log.Fatal("调用后台接口getWakeIotAddress失败:"+result.ErrorMessage);
                // Callers get null on failure and must check for it; the reason is only written to
                // the log.
                return null;
            }
            return result.Data;
        }

        /// <summary>
        /// 调用后台接口com.ifp.remote.platform.remote.service.api.api.WakeServerApiService的getUnitNameByCodeAndAdminEmail
        /// </summary>
        /// <param name="email">管理员邮箱</param>
        /// <param name="code">单位码</param>
        public async Task<CheckData> CheckUnitCodeAndAdminEmail(string email, string code)
        {
            //构造请求
            DmsWebHttpParams body = new DmsWebHttpParams()
            {
                InterfaceName = "com.ifp.remote.platform.remote.service.api.api.WakeServerApiService",
                Method = "getUnitNameByCodeAndAdminEmail",
                SuperParams = new List<object>()
                {
                    new Params<string>()
                    {
                        // code is placed before email in the argument list, the reverse of this
                        // method's own parameter order.
                        Type = "java.lang.String",
                        Value = code
                    },
                    new Params<string>()
                    {
                        Type = "java.lang.String",
                        Value = email
                    }
                }
            };
            DmsHttpRequest request = new DmsHttpRequest() {Params = body.ToString()};
            request.HttpHeaders["module"] = Module;
            request.HttpHeaders.Add("method", body.Method);
            request.HttpHeaders.Add("mdc-area", _areaId);
            //获取签名
            var sign = GetSign(request, body);
            request.HttpHeaders.Add("sign", sign);
            //发送请求
            DmsReponseData<CheckData> result = (await _wakeService.PostAsync<HttpJsonResponse>(request)).SerialReponseToObject<CheckData>();
            //检查数据
            if (result.Status != 1)
            {
                // The logged name differs from the remote method name
                // getUnitNameByCodeAndAdminEmail.
                Sytazo.IO.Log.Fatal("调用后台接口checkUnitCodeAndAdminEmail失败:" + result.ErrorMessage);
                return null;
            }
            return result.Data;
        }

        /// <summary>
        /// 调用后台接口com.ifp.remote.platform.remote.service.api.api.WakeServerApiService的getDeviceNameByCodeAndWakeupServerId
        /// </summary>
        /// <param name="code">单位码</param>
        /// <param name="wakeupId">wakeupId</param>
        public async Task<List<DeviceStatus>> GetDeviceNameByCodeAndWakeupServerId(string code, long wakeupId)
        {
            //构造请求
            DmsWebHttpParams body = new DmsWebHttpParams()
            {
                InterfaceName = "com.ifp.remote.platform.remote.service.api.api.WakeServerApiService",
                Method = "getDeviceNameByCodeAndWakeupServerId",
                SuperParams = new List<object>()
                {
                    new Params<string>()
                    {
                        Type = "java.lang.String",
                        Value = code
                    },
                    new Params<long>()
                    {
                        Type = "java.lang.Long",
                        Value=  wakeupId
                    }
                }
            };
            DmsHttpRequest request = new DmsHttpRequest() {Params = body.ToString()};
            request.HttpHeaders["module"] = Module;
            request.HttpHeaders.Add("method", body.Method);
            // Sends the stored area id, which stays empty if GetAreaId never succeeded.
            request.HttpHeaders.Add("mdc-area", _areaId);
            //获取签名
            var sign = GetSign(request, body);
            request.HttpHeaders.Add("sign", sign);
            //发送请求
            DmsReponseData<List<DeviceStatus>> result = (await _wakeService.PostAsync<HttpJsonResponse>(request))
                .SerialReponseToObject<List<DeviceStatus>>();
            //检查数据
            if (result.Status != 1)
            {
                Sytazo.IO.Log.Fatal("调用后台接口getDeviceNameByCodeAndWakeupServerId失败:" + result.ErrorMessage);
                return null;
            }
            //为了绑定的时候看得清楚，我们添加前缀，以免出现两个完全相等的情况
            for (int i = 0; i < result.Data.Count; i++)
            {
                // Prefixes each name with its one-based position so identical names stay
                // distinguishable in a bound list. For example, a second device named PC becomes
                // "2 / PC".
                result.Data[i].DeviceName = (i + 1).ToString()+ " / " + result.Data[i].DeviceName;
            }
            return result.Data;
        }
        /// <summary>
        /// Concatenates fixed labels and values in a fixed order: "body" plus the stripped body
        /// text, then the method, module, rpcType and timestamp headers, then AppSecret. The result
        /// is hashed with MD5. For method getArea and module M, the text contains
        /// "methodgetAreamoduleM" just before "rpcType". Every header read here must already exist,
        /// or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private string GetSign(DmsHttpRequest request,DmsWebHttpParams body)
        {
            //计算请求签名
            var sign = string.Empty;
            //body
            sign += "body";
            var tempBody = body.ToString();
            // Every quote, space and newline is removed, including spaces inside string values, so
            // the signed text is not byte-for-byte the body that is sent.
            sign += tempBody.Replace("\"", "").Replace(" ", "").Replace("\n", "");
            //method
            sign += "method" + request.HttpHeaders["method"];
            //module
            sign += "module" + request.HttpHeaders["module"];
            //dubbo
            sign += "rpcType" + request.HttpHeaders["rpcType"];
            //时间戳
            sign += "timestamp" + request.HttpHeaders["timestamp"];
            //密钥
            sign += AppSecret;
            //md5加密
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Bytes come from Encoding.Default, which on .NET Framework is the system ANSI code
            // page. BitConverter yields 16 dash-separated uppercase hex pairs, so removing the
            // dashes leaves a 32-character string.
            return BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(sign))).Replace("-", "")
                .ToUpper();
        }

        /// <summary>
        /// A process-wide shared instance. Its Module, AppSecret and stored area id are seen by
        /// every caller that uses it.
        /// </summary>
        public static DmsWebService Instance { get; } = new DmsWebService();
    }
}
