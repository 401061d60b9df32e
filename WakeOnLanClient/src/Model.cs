/*
 * Plain data types: the app configuration held in ConfigJson, plus Json.NET shapes for IoT
 * responses, device info and a list of MAC addresses.
 */
using System;
using Newtonsoft.Json;


namespace WakeOnLanClient
{
    // App config.
    public struct ConfigJson
    {
        public int ServerPort { get; set; } // 长连接服务端口
        public int DevicePort { get; set; } // 设备心跳上报端口
        public string RigisterUri { get; set; } // 设备注册请求地址
        public string ProductKey { get; set; } // 产品凭证参数 productKey
        public string ProductSecret { get; set; } // 产品凭证参数 productSecret
        public string BrokerHost { get; set; } // IoT mqtt host
        public string BrokerVersion { get; set; } // IoT mqtt version
        /// <summary>
        /// Sent as the name in the upload call and used as the device name when authenticating.
        /// </summary>
        public string ServerName { get; set; }
        public string BasicVersion { get; set; } // IoT 组件协议版本号
        public string BindingCode { get; set; } // 绑定码 6位数字
        public string AdminEmail { get; set; }
        /// <summary>
        /// Turns on logging of the IoT component's internal events in IotConnect.
        /// </summary>
        public bool IsOpenIoTDebug { get; set; }
        public string CurrentModel { get; set; }
    }


    #region IoTResponse

    /// <summary>
    /// Shape of the upload call's response data; IotConnect reads Id from it and treats only a
    /// positive value as valid.
    /// </summary>
    internal struct Body
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }

    internal struct ResponseData
    {
        [JsonProperty("traceId")]
        public string TraceId { get; set; }

        [JsonProperty("body")]
        public Body Body { get; set; }
    }

    /// <summary>
    /// Nests ResponseData, which in turn nests Body, so in this envelope the id sits at
    /// data.body.id.
    /// </summary>
    internal struct IoTResponse
    {
        /// <summary>
        /// 返回码 000-成功，其他失败
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("data")]
        public ResponseData ResponseData{ get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    #endregion


    #region DeviceInfo

    internal struct DeviceInfo
    {
        public int Id { get; set; }
        public string BindingCode { get; set; }
        public string Uid { get; set; }
        public string ServerName { get; set; }
        /// <summary>
        /// Not stored: each read formats the current local time with a 24-hour clock, so two reads
        /// can differ.
        /// </summary>
        public string TimeSpan => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    #endregion

    internal struct IoTParams
    {
        /// <summary>
        /// Serialized under the macs key as a JSON array of strings.
        /// </summary>
        [JsonProperty("macs")]
        public string[] Macs { get; set; }
    }
}
