/*
 * Sends requests to the single URL in Host and returns the raw body text wrapped in the caller's
 * response type. Headers from each HttpRequest are copied onto that message. The HTTP status code
 * is not checked, so error responses come back as ordinary content.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WakeOnLanClient
{
    /// <summary>
    /// Http网络服务接口
    /// </summary>
    public class WakeWebService:IWakeWebService
    {
        public string Host { get; set; }
        private static readonly HttpClient _client = new HttpClient();
        public WakeWebService()
        {
            // _client is static, so each new instance clears the default headers for all
            // instances. Request headers are therefore set on each message instead.
            _client.DefaultRequestHeaders.Clear();
        }


        public async Task<TResponse> GetAsync<TResponse>(HttpRequest request) where TResponse : HttpResponse,new()
        {
            //添加请求头
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, Host);
            foreach (var httpHeader in request.HttpHeaders)
            {
                requestMessage.Headers.Add(httpHeader.Key,httpHeader.Value);
            }
            //发送并获取响应
            string response =await (await _client.SendAsync(requestMessage)).Content.ReadAsStringAsync();
            //解析响应并返回
            TResponse result = new TResponse {ResponseContent = response};
            return result; 
        }

        public async Task<TResponse> PostAsync<TResponse>(HttpRequest request) where TResponse : HttpResponse, new()
        {
            //配置请求头
            StringContent requestContent = new StringContent(request.Params);
            foreach (var httpHeader in request.HttpHeaders)
            {
                // Custom headers go on the content headers, so they travel with the body.
                // ContentType is assigned afterwards to replace StringContent's default text/plain
                // type.
                requestContent.Headers.Add(httpHeader.Key,httpHeader.Value);
            }
            //配置请求类型
            requestContent.Headers.ContentType = new MediaTypeHeaderValue(request.ContentType);
            //发送并获取响应
            string responseContent = await (await _client.PostAsync(Host, requestContent)).Content.ReadAsStringAsync();
            //解析响应并返回
            TResponse result = new TResponse {ResponseContent = responseContent};
            return result;
        }
    }
}
