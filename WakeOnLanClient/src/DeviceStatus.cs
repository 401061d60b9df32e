using Newtonsoft.Json;

namespace WakeOnLanClient
{
    /// <summary>
    /// 设备网络状态
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        [JsonProperty("name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// 设备状态
        /// </summary>
        [JsonProperty("onlineStatus")]
        public bool Status { get; set; }
    }
}
