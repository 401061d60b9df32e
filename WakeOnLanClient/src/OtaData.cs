using Newtonsoft.Json;

namespace WakeOnLanClient
{
    /// <summary>
    /// 升级数据
    /// </summary>
    public partial class OtaData
    {
        /// <summary>
        /// 是否有升级
        /// </summary>
        [JsonProperty("hasUpdate")]
        public bool HasUpdate { get; set; }

        /// <summary>
        /// 升级政策的id
        /// </summary>
        [JsonProperty("policyId")]
        public string PolicyId { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        [JsonProperty("fileSize")]
        public long FileSize { get; set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 是否静默下载
        /// </summary>
        [JsonProperty("isSilentDownload")]
        public bool IsSilentDownload { get; set; }

        /// <summary>
        /// 文件MD5
        /// </summary>
        [JsonProperty("fileMd5")]
        public string FileMd5 { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [JsonProperty("versionCode")]
        public string VersionCode { get; set; }

        /// <summary>
        /// 是否强制升级
        /// </summary>
        [JsonProperty("isForceUpdate")]
        public bool IsForceUpdate { get; set; }

        /// <summary>
        /// 升级内容
        /// </summary>
        [JsonProperty("updateDesc")]
        public string UpdateDesc { get; set; }
    }
}
