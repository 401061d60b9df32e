// Stand-in for the native IoT device SDK that IoTLib wraps: the IoTHttp and IoTMqtt clients,
// the module functions IoTLib calls and the std::string that TopicArgs reads. It is a small
// managed replacement, not the vendor's SDK: registration over HttpClient, the MQTT session over
// MQTTnet, speaking the wire format that stubs/Platform serves:
//   register: POST {registerUri} {"productKey","productSecret","deviceInfo":[..]}
//             -> {"code":"000","data":{"deviceId","deviceSecret"}}
//   MQTT:     client id = deviceId, user name = productKey, password = deviceSecret;
//             the device publishes iot/{deviceId}/call {"id","traceId","version","method","params"},
//             the platform answers on iot/{deviceId}/reply {"id","code","message","data"} and sends
//             commands on iot/{deviceId}/command {"method","params"}.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The native register client. The four-byte object holds the handle of its managed state.
/// </summary>
public struct IoTHttp
{
    internal int Handle;
}

/// <summary>
/// The native MQTT client. The four-byte object holds the handle of its managed state.
/// </summary>
public struct IoTMqtt
{
    internal int Handle;
}

namespace std
{
    /// <summary>
    /// The layout of a native std::string: 16 bytes of inline text or a heap pointer, the length
    /// at 0x10 and the capacity at 0x14.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 0x18)]
    public struct NativeStringBuffer
    {
    }
}

/// <summary>
/// The SDK's module functions. Objects are allocated natively, as the wrapper frees them with
/// DeleteSized after their Destroy function.
/// </summary>
public static unsafe class NativeModule
{
    private static readonly ConcurrentDictionary<int, object> States = new ConcurrentDictionary<int, object>();
    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    private static readonly TimeSpan ServiceCallTimeout = TimeSpan.FromSeconds(10);
    private static int _lastHandle;

    public static IoTHttp* CreateIoTHttp(string registerUri, string[] deviceInfo)
    {
        var http = (IoTHttp*)NativeMemory.Alloc((nuint)sizeof(IoTHttp));
        http->Handle = Add(new RegisterState { RegisterUri = registerUri, DeviceInfo = deviceInfo });
        return http;
    }

    /// <summary>
    /// Registers the device described at creation; false when the service refuses it or cannot be
    /// reached.
    /// </summary>
    public static bool IoTHttpRegister(IoTHttp* http, string productKey, string productSecret,
        out string deviceId, out string deviceSecret)
    {
        deviceId = null;
        deviceSecret = null;
        if (!States.TryGetValue(http->Handle, out var state))
        {
            return false;
        }

        var register = (RegisterState)state;
        try
        {
            var body = JsonConvert.SerializeObject(new { productKey, productSecret, deviceInfo = register.DeviceInfo });
            var response = Http.PostAsync(register.RegisterUri, new StringContent(body, Encoding.UTF8, "application/json"))
                .GetAwaiter().GetResult();
            var json = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            if ((string)json["code"] != "000")
            {
                return false;
            }

            deviceId = (string)json["data"]["deviceId"];
            deviceSecret = (string)json["data"]["deviceSecret"];
            return !string.IsNullOrEmpty(deviceId);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static void DestroyIoTHttp(IoTHttp* http)
    {
        States.TryRemove(http->Handle, out _);
    }

    /// <summary>
    /// onRequest receives the method and params of each command the platform sends.
    /// </summary>
    public static IoTMqtt* CreateIoTMqtt(Action<string, string> onRequest)
    {
        var mqtt = (IoTMqtt*)NativeMemory.Alloc((nuint)sizeof(IoTMqtt));
        mqtt->Handle = Add(new MqttState { OnRequest = onRequest });
        return mqtt;
    }

    /// <summary>
    /// Opens the session at host ("tcp://address:port"); false when the broker refuses the device
    /// or cannot be reached.
    /// </summary>
    public static bool IoTMqttConnect(IoTMqtt* mqtt, string host, string productKey, string deviceId,
        string deviceSecret)
    {
        if (!States.TryGetValue(mqtt->Handle, out var state) || string.IsNullOrEmpty(host))
        {
            return false;
        }

        var session = (MqttState)state;
        try
        {
            var uri = new Uri(host);
            var client = new MqttClientFactory().CreateMqttClient();
            session.Client = client;
            session.Topic = "iot/" + deviceId + "/";
            client.ApplicationMessageReceivedAsync += e =>
            {
                session.OnMessage(e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(uri.Host, uri.Port)
                .WithClientId(deviceId)
                .WithCredentials(productKey, deviceSecret)
                .WithTimeout(TimeSpan.FromSeconds(10))
                .Build();
            var result = client.ConnectAsync(options).GetAwaiter().GetResult();
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                return false;
            }

            client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(session.Topic + "reply")
                .WithTopicFilter(session.Topic + "command")
                .Build()).GetAwaiter().GetResult();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends one service call and waits a bounded time for its reply; true only when the reply
    /// came back with code "000".
    /// </summary>
    public static bool IoTMqttServiceCall(IoTMqtt* mqtt, string traceId, string version, string method,
        string @params, out string code, out string message, out string data)
    {
        code = null;
        message = null;
        data = null;
        if (!States.TryGetValue(mqtt->Handle, out var state) || ((MqttState)state).Client?.IsConnected != true)
        {
            return false;
        }

        var session = (MqttState)state;
        var id = Interlocked.Increment(ref session.LastCallId);
        var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        session.PendingCalls[id] = reply;
        try
        {
            var payload = JsonConvert.SerializeObject(new { id, traceId, version, method, @params });
            session.Client.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(session.Topic + "call")
                .WithPayload(payload)
                .Build()).GetAwaiter().GetResult();
            if (!reply.Task.Wait(ServiceCallTimeout))
            {
                return false;
            }

            var json = reply.Task.Result;
            code = (string)json["code"];
            message = (string)json["message"];
            data = json["data"]?.ToString(Formatting.None);
            return code == "000";
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            session.PendingCalls.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Ends the session; the platform sees the device go.
    /// </summary>
    public static void DestroyIoTMqtt(IoTMqtt* mqtt)
    {
        if (States.TryRemove(mqtt->Handle, out var state) && ((MqttState)state).Client is IMqttClient client)
        {
            try
            {
                client.DisconnectAsync().GetAwaiter().GetResult();
            }
            catch (Exception)
            {
            }

            client.Dispose();
        }
    }

    public static void DeleteSized(void* pointer, uint size)
    {
        NativeMemory.Free(pointer);
    }

    private static int Add(object state)
    {
        var handle = Interlocked.Increment(ref _lastHandle);
        States[handle] = state;
        return handle;
    }

    private sealed class RegisterState
    {
        public string RegisterUri;
        public string[] DeviceInfo;
    }

    private sealed class MqttState
    {
        public IMqttClient Client;
        public string Topic;
        public Action<string, string> OnRequest;
        public int LastCallId;
        public readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> PendingCalls =
            new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();

        public void OnMessage(string topic, string payload)
        {
            var json = JObject.Parse(payload);
            if (topic == Topic + "reply")
            {
                if (PendingCalls.TryGetValue((int)json["id"], out var reply))
                {
                    reply.TrySetResult(json);
                }
            }
            else if (topic == Topic + "command")
            {
                // Off the receive loop, so a handler that waits does not hold up replies.
                Task.Run(() => OnRequest?.Invoke((string)json["method"], (string)json["params"]));
            }
        }
    }
}
