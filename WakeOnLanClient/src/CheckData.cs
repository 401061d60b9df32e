using Newtonsoft.Json;

namespace WakeOnLanClient
{ 

    /// <summary>
    /// 单位码和管理员邮箱的验证结果对象
    /// </summary>
    public class CheckData
    {
        /// <summary>
        /// 是否匹配
        /// </summary>
        [JsonProperty("isExist")]
        public bool IsExist { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
