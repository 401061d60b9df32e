/*
 * Json.NET shapes for over-the-air update requests and their data: region, localized text, update
 * records and request parameters. OtaHttpRequest sets the JSON content type and the headers sent
 * with an update request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace WakeOnLanClient
{
    public class Region
    {
        [JsonProperty("code")]
        public string Code{get;set;}

        /// <summary>
        /// The JSON key default is a C# keyword, so the property is named Default.
        /// </summary>
        [JsonProperty("default")]

        public string Default { get; set; }
    }

    public class Locales
    {
        [JsonProperty("en")]
        public string EnValue { get; set; }

        /// <summary>
        /// Maps the zh-cn key, whose hyphen cannot appear in a C# name.
        /// </summary>
        [JsonProperty("zh-cn")]
        public string ZhCNValue { get; set; }
    }

    public partial class OtaData
    {
        [JsonProperty("createTime")]
        public string CreateTime { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("region")]
        public Region Region { get; set; }

        [JsonProperty("stVersionId")]
        public string StVersionId { get; set; }

        [JsonProperty("locales")]
        public Locales Locales { get; set; }
    }

    public struct OtaParams
    {
        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("policyId")]
        public string PolicyId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("versionCode")]
        public string VersionCode { get; set; }

        [JsonProperty("deviceMac")]
        public string DeviceMac { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }
    }

    /// <summary>
    /// The headers are fixed at construction, so the timestamp header records when this request
    /// object was created, not when it is sent.
    /// </summary>
    public class OtaHttpRequest:HttpRequest
    {
        public OtaHttpRequest()
        {
            HttpHeaders = new Dictionary<string, string>()
            {
                {"module", "ifp-ota-platform"},
                {"rpcType", "dubbo"},
                {"appKey", "YOUR_OTA_APP_KEY"},
                {"timestamp", DateTime.UtcNow.GetTimestamp().ToString(CultureInfo.InvariantCulture)}
            };
            ContentType = "application/json";
        }
    }
}
