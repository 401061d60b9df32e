/*
 * Asks an update gateway whether a newer version exists for this application and device.
 * GetUpdateData wraps the version and MAC in one typed parameter object and builds an
 * OtaHttpRequest with the method header and MD5 sign. It posts through its own WakeWebService and
 * returns the data when status is 1; otherwise it logs and returns null. The signing steps match
 * the DMS service's, but this class uses its own AppSecret.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace WakeOnLanClient
{
    /// <summary>
    /// Ota的网络接口
    /// </summary>
    public class OtaWebService
    {
        /// <summary>
        /// 网络接口域名  
        /// </summary>
        public string Host
        {
            get { return _host; }
            set
            {
                _host = value;
                _wakeService.Host = _host;
            }
        }

        public string AppSecret { get; set; } = "YOUR_APP_SECRET";
        public string Module { get; set; } = "ifp-ota-platform";

        private readonly WakeWebService _wakeService = new WakeWebService();
        private string _host = "https://ota-gateway-dev.example/";

        public OtaWebService()
        {
            _wakeService.Host = _host;
        }

        /// <summary>
        /// 调用后台接口 com.ifp.ota.update.service.api.UpdateDataApiService 的 getUpdateData
        /// </summary>
        /// <param name="versionCode">版本号</param>
        /// <param name="mac">mac地址</param>
        public async Task<OtaData> GetUpdateData(string versionCode, string mac)
        {
            //构造请求
            DmsWebHttpParams body = new DmsWebHttpParams()
            {
                InterfaceName = "com.ifp.ota.update.service.api.UpdateDataApiService",
                Method = "getUpdateData",
                SuperParams = new List<object>()
                {
                    new Params<OtaParams>()
                    {
                        // The whole update query travels as a single parameter whose Java type
                        // name describes an object, rather than as separate string arguments.
                        Type = "com.ifp.ota.update.service.dto.update.UpdateGetDto",
                        Value = new OtaParams()
                        {
                            AppKey = "YOUR_APP_KEY",
                            Platform = "Windows_App",
                            VersionCode = versionCode,
                            DeviceMac = mac
                        }
                    },
                }
            };
            // Unlike the DMS calls, the module header is not overwritten here and no mdc-area
            // header is sent.
            OtaHttpRequest request = new OtaHttpRequest { Params = body.ToString() };
            // method must be present before GetSign runs, because the signature reads it from the
            // headers.
            request.HttpHeaders.Add("method", body.Method);
            //获取签名
            var sign = GetSign(request,body);
            request.HttpHeaders.Add("sign", sign);
            //发送请求
            DmsReponseData<OtaData> result = (await _wakeService.PostAsync<HttpJsonResponse>(request)).SerialReponseToObject<OtaData>();
            //检查数据
            if (result.Status != 1)
            {
                Sytazo.IO.Log.Fatal("调用后台接口 getUpdateData 失败: " + result.ErrorMessage);
                return null;
            }
            return result.Data;
        }

        /// <summary>
        /// Reads module, rpcType and timestamp straight from the request, so OtaHttpRequest must
        /// supply them or the indexer throws KeyNotFoundException. Otherwise it builds the same
        /// label-value string and uppercase MD5 hex as the DMS signer.
        /// </summary>
        private string GetSign(OtaHttpRequest request, DmsWebHttpParams body)
        {
            //计算请求签名
            var sign = string.Empty;
            //body
            sign += "body";
            var tempBody = body.ToString();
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
            return BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(sign))).Replace("-", "")
                .ToUpper();
        }

        /// <summary>
        /// A shared instance for the whole process.
        /// </summary>
        public static OtaWebService Instance { get; } = new OtaWebService();
    }
}
