using Newtonsoft.Json;
using System.Security.Cryptography;

namespace WakeOnLanClient
{
    /// <summary>
    /// 接收Iot后台配置参数的对象
    /// </summary>
    public class IoTConfig
    {
        /// <summary>
        /// 注册账号地址
        /// </summary>
        [JsonProperty("registerUrl")]
        public string RegisterUrl { get; set; }

        /// <summary>
        /// 中间件地址
        /// </summary>
        [JsonProperty("brokerUrl")]
        public string BrokerUrl { get; set; }

        /// <summary>
        /// 产品key
        /// </summary>
        [JsonProperty("productKey")]
        public string ProductKey { get; set; }

        /// <summary>
        /// 产品secret
        /// </summary>
        [JsonProperty("productSecret")]
        public string ProductSecret { get; set; }
    }
}
