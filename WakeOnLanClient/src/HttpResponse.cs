/*
 * Wraps raw response text and converts it into DmsReponseData<T>. Status defaults to -1, so a
 * reply without a status field reads as failure to the callers, which accept only 1.
 */
using Newtonsoft.Json;

namespace WakeOnLanClient
{
    /// <summary>
    /// Http的返回
    /// </summary>
    public class HttpResponse
    {
        public string ResponseContent { get; set; }
    }

    /// <summary>
    /// Json格式的http返回
    /// </summary>
    public class HttpJsonResponse : HttpResponse, IReponseData
    {
        /// <summary>
        /// 将自定义格式的返回数据序列化为对象
        /// </summary>
        public DmsReponseData<T> SerialReponseToObject<T>()
        {
            return JsonConvert.DeserializeObject<DmsReponseData<T>>(ResponseContent,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }


    /// <summary>
    /// 后台返回格式
    /// </summary>
    public class DmsReponseData<T>
    {
        [JsonProperty("errCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errMsg")]
        public string ErrorMessage { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        /// <summary>
        /// Private setter-only properties let Newtonsoft map the alternative code and message keys
        /// onto ErrorCode and ErrorMessage. If both errMsg and message appear, the one later in the
        /// JSON wins.
        /// </summary>
        [JsonProperty("code")]
        private int Code { set { ErrorCode = value.ToString(); } }

        [JsonProperty("message")]
        private string Message { set { ErrorMessage = value; } }

        [JsonProperty("status")]
        public int Status { get; set; } = -1;
    }
}
