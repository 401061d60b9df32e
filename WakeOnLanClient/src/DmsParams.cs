/*
 * Json.NET shapes for a typed type/value pair and for a call made of an interface name, a method
 * and a list of parameters; the call can render itself as JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WakeOnLanClient
{
    public struct Params<T>
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public T Value { get; set; }
    }
    public struct DmsWebHttpParams
    {
        /// <summary>
        /// interface name
        /// </summary>
        [JsonProperty("interfaceName")]
        public string InterfaceName { get; set; }

        /// <summary>
        /// method
        /// </summary>
        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// [params]
        /// </summary>
        [JsonProperty("superParams")]
        public IList<object> SuperParams { get; set; }

        public override string ToString()
        {
            // Null properties are left out, so an unset SuperParams produces no superParams key,
            // e.g. {"interfaceName":"a","method":"b"}.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
