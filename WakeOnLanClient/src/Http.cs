/*
 * Declares web-call contracts: a response that converts itself to DmsReponseData<T>, and a service
 * with a settable Host whose generic GET and POST turn an HttpRequest into an HttpResponse
 * subtype.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WakeOnLanClient
{
    public interface IReponseData
    {
        DmsReponseData<T> SerialReponseToObject<T>();
    }

    public interface IWakeWebService
    {
        string Host { get; set; }
        Task<TResponse> GetAsync<TResponse>(HttpRequest request) where TResponse : HttpResponse, new();
        Task<TResponse> PostAsync<TResponse>(HttpRequest request) where TResponse : HttpResponse, new();
    }
}
