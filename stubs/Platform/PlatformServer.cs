// Stand-in for the device-management cloud the client talks to: the dubbo-style HTTP gateway (DMS
// and OTA), the IoT register service, the MQTT broker, a wake trigger and the installer download.
// A small replacement on loopback, not the real platform: it answers from platform.json and from
// what clients send it. The MQTT wire format is the one stubs/IoTSdk speaks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform
{
    /// <summary>
    /// Settings read from platform.json. Anything the JSON leaves out keeps its default: the
    /// address below, and 0 or null for the rest.
    /// </summary>
    public class PlatformData
    {
        /// <summary>
        /// StartAsync reads this with IPAddress.Parse, so it must be a literal IP address, not a
        /// host name.
        /// </summary>
        public string Address { get; set; } = "127.0.0.1";
        /// <summary>
        /// A value of 0 or less, which is also what a missing value gives, makes StartAsync pick a
        /// free port. MqttPort works the same way.
        /// </summary>
        public int HttpPort { get; set; }
        public int MqttPort { get; set; }
        /// <summary>
        /// Register checks both product values against what a device sends. OnValidatingConnection
        /// requires ProductKey as the MQTT user name. getWakeIotAddress hands both values out.
        /// </summary>
        public string ProductKey { get; set; }
        public string ProductSecret { get; set; }

        /// <summary>
        /// The gateway's app secrets of each module, one for each environment that uses it.
        /// </summary>
        public Dictionary<string, List<string>> AppSecrets { get; set; }

        /// <summary>
        /// UpdateData offers this release, and Handle serves its file at /download/ followed by the
        /// file's name.
        /// </summary>
        public Release Release { get; set; }
        /// <summary>
        /// Looked up by admin email (case-insensitive, for getArea) and by binding code (exact
        /// ordinal match).
        /// </summary>
        public List<Unit> Units { get; set; }

        /// <summary>
        /// Release must be present in the JSON, because its File is rewritten here relative to the
        /// JSON file's folder. A rooted File stays as it is, since Path.Combine drops the first
        /// part when the second is rooted.
        /// </summary>
        public static PlatformData Load(string path)
        {
            var data = JsonConvert.DeserializeObject<PlatformData>(File.ReadAllText(path));
            data.Release.File = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), data.Release.File);
            return data;
        }
    }

    public class Release
    {
        /// <summary>
        /// Compared with Version.Parse, so it needs a dotted numeric form such as "1.2.0".
        /// </summary>
        public string VersionCode { get; set; }
        public string UpdateDesc { get; set; }
        public string File { get; set; }
    }

    /// <summary>
    /// BindingCode ties a unit to wake servers and to the device list.
    /// </summary>
    public class Unit
    {
        public string BindingCode { get; set; }
        public string AdminEmail { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public List<Device> Devices { get; set; }
    }

    public class Device
    {
        public string Name { get; set; }
        /// <summary>
        /// Reported as configured; this flag does not follow broker connections.
        /// </summary>
        public bool OnlineStatus { get; set; }
    }

    /// <summary>
    /// Serves the HTTP gateway and the MQTT broker from one process. State from both sides meets in
    /// the collections below, which _locker guards, because HTTP handlers and broker events run on
    /// different threads.
    /// </summary>
    public sealed class PlatformServer : IDisposable
    {
        private readonly PlatformData _data;
        private readonly object _locker = new object();
        private readonly HttpListener _listener = new HttpListener();
        private MqttServer _broker;

        // Registered IoT devices by their device info, and by id their secret.
        private readonly Dictionary<string, string> _deviceIds = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _deviceSecrets = new Dictionary<string, string>();
        /// <summary>
        /// Client ids of sessions connected now. Wake only sends to these.
        /// </summary>
        private readonly HashSet<string> _connectedDevices = new HashSet<string>();
        /// <summary>
        /// Keyed by the id RegisterWakeServer issues, starting at 1.
        /// </summary>
        private readonly Dictionary<int, WakeServer> _wakeServers = new Dictionary<int, WakeServer>();

        /// <summary>
        /// Nothing listens until StartAsync runs.
        /// </summary>
        public PlatformServer(PlatformData data)
        {
            _data = data;
        }

        /// <summary>
        /// The gateway's address, also the base of the register service and the downloads.
        /// </summary>
        public string BaseUrl { get; private set; }

        public string BrokerUrl { get; private set; }

        /// <summary>
        /// Starts the HTTP side and the broker; a port of 0 in the data takes a free one.
        /// </summary>
        public async Task StartAsync()
        {
            var address = IPAddress.Parse(_data.Address);
            var httpPort = _data.HttpPort > 0 ? _data.HttpPort : FreePort(address);
            var mqttPort = _data.MqttPort > 0 ? _data.MqttPort : FreePort(address);
            // No trailing slash. The listener prefix adds one, because HttpListener prefixes must
            // end in "/".
            BaseUrl = $"http://{address}:{httpPort}";
            BrokerUrl = $"tcp://{address}:{mqttPort}";

            // The broker binds only to the configured address, as the HTTP side does.
            _broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(address)
                .WithDefaultEndpointPort(mqttPort)
                .Build());
            // Handlers are attached before the broker starts, so no early connection goes
            // unvalidated or uncounted.
            _broker.ValidatingConnectionAsync += OnValidatingConnection;
            // Client ids here are device ids, because OnValidatingConnection only admits ids that
            // hold an issued secret. The bool that Add and Remove return is discarded by Locked.
            _broker.ClientConnectedAsync += e => Locked(() => _connectedDevices.Add(e.ClientId));
            _broker.ClientDisconnectedAsync += e => Locked(() => _connectedDevices.Remove(e.ClientId));
            _broker.InterceptingPublishAsync += OnPublish;
            // The broker is running before the gateway answers, so a BrokerUrl handed out by
            // getWakeIotAddress already accepts connections.
            await _broker.StartAsync();

            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            // The accept loop runs in the background, so StartAsync returns once both sides
            // listen.
            _ = Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContextAsync throw, which ends ServeAsync.
            // The null checks cover a Dispose without StartAsync.
            _listener.Close();
            _broker?.StopAsync().GetAwaiter().GetResult();
            _broker?.Dispose();
        }

        private static int FreePort(IPAddress address)
        {
            // Port 0 lets the OS choose a port. The listener is stopped at once, so the real
            // server can bind that port afterwards.
            var listener = new TcpListener(address, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Adapts a bool-returning set operation to the broker's Task-returning events, running it
        /// under _locker.
        /// </summary>
        private Task Locked(Func<bool> action)
        {
            lock (_locker)
            {
                action();
            }

            return Task.CompletedTask;
        }

        #region HTTP

        /// <summary>
        /// Each request runs on its own task, so a long download does not hold up gateway calls.
        /// </summary>
        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync fails once Dispose closes the listener, and that ends the
                    // loop.
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                // Only the release file's own name is served. Any other download path falls
                // through to the 404 below.
                if (request.HttpMethod == "GET" && path == "/download/" + Path.GetFileName(_data.Release.File))
                {
                    using (var file = File.OpenRead(_data.Release.File))
                    {
                        // The length is set before streaming, so the response carries the file
                        // size.
                        response.ContentLength64 = file.Length;
                        await file.CopyToAsync(response.OutputStream);
                    }

                    // The finally block still closes the response.
                    return;
                }

                // The body is read for every other route, even one that ends in 404.
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }

                JToken answer;
                // The key joins method and path, for example "POST /wake".
                switch (request.HttpMethod + " " + path)
                {
                    case "POST /":
                        answer = Gateway(request.Headers, body);
                        break;
                    case "POST /iot-platform-register-service/register":
                        answer = Register(JObject.Parse(body));
                        break;
                    case "POST /wake":
                        answer = Wake(JObject.Parse(body));
                        break;
                    default:
                        // The 404 goes out with an empty body when finally closes the response.
                        response.StatusCode = 404;
                        return;
                }

                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                response.ContentType = "application/json";
                await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // Malformed JSON, missing fields or a bad argument index anywhere above all end
                // here as 400.
                response.StatusCode = 400;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The dubbo-style gateway: checks the sign with the module's secret, then answers the
        /// method named in the body as {"status":1,"data":…}, or {"status":0,"errMsg":…}.
        /// </summary>
        private JToken Gateway(System.Collections.Specialized.NameValueCollection headers, string body)
        {
            // An unknown module has no secrets, so its sign check always fails.
            var module = headers["module"] ?? "";
            var secrets = _data.AppSecrets.TryGetValue(module, out var list) ? list : new List<string>();
            // Any one of the module's secrets is accepted, one for each environment.
            if (!secrets.Any(secret => Sign(body, headers, secret) == headers["sign"]))
            {
                return Failure("sign check failed");
            }

            var call = JObject.Parse(body);
            // Each argument is an object with a "value" field. With no superParams, Arg(0) throws,
            // and Handle answers 400.
            var args = call["superParams"] as JArray ?? new JArray();
            string Arg(int i) => (string)args[i]["value"];
            switch ((string)call["method"])
            {
                case "getArea":
                    // The first unit whose admin email matches wins.
                    var unit = _data.Units.FirstOrDefault(u => SameEmail(u.AdminEmail, Arg(0)));
                    return unit == null ? Failure("no area for this email") : Success(unit.Area);
                case "getWakeIotAddress":
                    return Success(new JObject
                    {
                        ["registerUrl"] = BaseUrl,
                        ["brokerUrl"] = BrokerUrl,
                        ["productKey"] = _data.ProductKey,
                        ["productSecret"] = _data.ProductSecret
                    });
                case "getUnitNameByCodeAndAdminEmail":
                    var match = _data.Units.FirstOrDefault(u => u.BindingCode == Arg(0) && SameEmail(u.AdminEmail, Arg(1)));
                    // No match is still a success, just with isExist false and name null.
                    return Success(new JObject { ["isExist"] = match != null, ["name"] = match?.Name });
                case "getDeviceNameByCodeAndWakeupServerId":
                    // The second argument is read as an integer wake server id.
                    return Success(DevicesOf(Arg(0), (int)args[1]["value"]));
                case "getUpdateData":
                    return Success(UpdateData((JObject)args[0]["value"]));
                default:
                    return Failure("unknown method " + call["method"]);
            }
        }

        /// <summary>
        /// The sign both DmsWebService and OtaWebService compute: the body without quotes, spaces
        /// and line breaks, then the method, module, rpcType and timestamp headers and the secret,
        /// as an upper-case MD5.
        /// </summary>
        private static string Sign(string body, System.Collections.Specialized.NameValueCollection headers, string secret)
        {
            // Example: the body {"a": 1} becomes {a:1}. Only double quotes, spaces and \n are
            // removed, so \r and tabs stay. A missing header adds nothing to the text.
            var text = "body" + body.Replace("\"", "").Replace(" ", "").Replace("\n", "")
                       + "method" + headers["method"] + "module" + headers["module"]
                       + "rpcType" + headers["rpcType"] + "timestamp" + headers["timestamp"] + secret;
            // Convert.ToHexString gives upper-case hex, which must equal the sign header exactly.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static bool SameEmail(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static JObject Success(JToken data) => new JObject { ["status"] = 1, ["data"] = data };

        private static JObject Failure(string message) => new JObject { ["status"] = 0, ["errMsg"] = message };

        private JArray DevicesOf(string bindingCode, int wakeServerId)
        {
            lock (_locker)
            {
                // Returns an empty list when the id is unknown or was registered for another
                // binding code.
                if (!_wakeServers.TryGetValue(wakeServerId, out var server) || server.BindingCode != bindingCode)
                {
                    return new JArray();
                }
            }

            // First cannot fail here, because OnPublish only lets RegisterWakeServer store a
            // binding code that belongs to a configured unit.
            var unit = _data.Units.First(u => u.BindingCode == bindingCode);
            return new JArray(unit.Devices.Select(d => new JObject { ["name"] = d.Name, ["onlineStatus"] = d.OnlineStatus }));
        }

        private JObject UpdateData(JObject updateGet)
        {
            // Version compares numerically, so "1.9.0" < "1.10.0" is true, where a string
            // comparison would say otherwise. A malformed version throws, and the client gets 400.
            var hasUpdate = Version.Parse((string)updateGet["versionCode"]) < Version.Parse(_data.Release.VersionCode);
            return new JObject
            {
                ["hasUpdate"] = hasUpdate,
                ["versionCode"] = _data.Release.VersionCode,
                ["fileSize"] = new FileInfo(_data.Release.File).Length,
                ["fileMd5"] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(_data.Release.File))),
                ["updateDesc"] = _data.Release.UpdateDesc,
                ["downloadUrl"] = BaseUrl + "/download/" + Path.GetFileName(_data.Release.File)
            };
        }

        /// <summary>
        /// Issues a device id and secret for the device info sent; the same device keeps its id.
        /// </summary>
        private JObject Register(JObject body)
        {
            if ((string)body["productKey"] != _data.ProductKey || (string)body["productSecret"] != _data.ProductSecret)
            {
                // The refusal travels in the body code, while the HTTP status stays 200.
                return new JObject { ["code"] = "401", ["message"] = "product authentication failed" };
            }

            // For example ["pc","00-11"] becomes "pc|00-11". Missing device info gives "", so all
            // such devices share one id.
            var deviceInfo = string.Join("|", body["deviceInfo"]?.Values<string>() ?? Enumerable.Empty<string>());
            lock (_locker)
            {
                if (!_deviceIds.TryGetValue(deviceInfo, out var deviceId))
                {
                    // Entries are never removed, so the count yields unique ids: device-1,
                    // device-2, and so on.
                    deviceId = "device-" + (_deviceIds.Count + 1);
                    _deviceIds[deviceInfo] = deviceId;
                }

                // Each registration issues a new secret; the one issued before stops working.
                var deviceSecret = Guid.NewGuid().ToString("N");
                _deviceSecrets[deviceId] = deviceSecret;
                return new JObject
                {
                    ["code"] = "000",
                    ["data"] = new JObject { ["deviceId"] = deviceId, ["deviceSecret"] = deviceSecret }
                };
            }
        }

        /// <summary>
        /// The wake trigger: {"wakeServerId":N} or {"bindCode":"…"}, and "macs". Sends the command
        /// "wakeup" to each connected wake server that matches and answers how many it reached.
        /// </summary>
        private JObject Wake(JObject body)
        {
            // An absent wakeServerId gives null, which matches no key.
            var wakeServerId = (int?)body["wakeServerId"];
            var bindingCode = (string)body["bindCode"];
            List<string> deviceIds;
            lock (_locker)
            {
                // A server that matches by both id and binding code is still listed once, since
                // each dictionary entry is tested once.
                deviceIds = _wakeServers
                    .Where(w => w.Key == wakeServerId || (bindingCode != null && w.Value.BindingCode == bindingCode))
                    .Select(w => w.Value.DeviceId)
                    .Where(_connectedDevices.Contains)
                    .ToList();
            }

            var command = new JObject
            {
                ["method"] = "wakeup",
                ["params"] = new JObject { ["macs"] = body["macs"] }.ToString(Formatting.None)
            };
            foreach (var deviceId in deviceIds)
            {
                Send("iot/" + deviceId + "/command", command);
            }

            // This counts devices the command was sent to, not devices that woke.
            return new JObject { ["sent"] = deviceIds.Count };
        }

        #endregion

        #region MQTT

        private Task OnValidatingConnection(ValidatingConnectionEventArgs e)
        {
            lock (_locker)
            {
                // Only the latest secret issued for that device id passes, and it must come with
                // ProductKey as the user name. A null client id looks up "", which never has a
                // secret.
                if (e.UserName != _data.ProductKey ||
                    !_deviceSecrets.TryGetValue(e.ClientId ?? "", out var secret) || e.Password != secret)
                {
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A device's service call on iot/{deviceId}/call is answered on iot/{deviceId}/reply.
        /// </summary>
        private Task OnPublish(InterceptingPublishEventArgs e)
        {
            // The topic is built from the sender's own client id, so a device is answered only for
            // calls on its own topic. Other publishes are left to the broker as they are.
            var topic = "iot/" + e.ClientId + "/";
            if (e.ApplicationMessage.Topic != topic + "call")
            {
                return Task.CompletedTask;
            }

            var call = JObject.Parse(e.ApplicationMessage.ConvertPayloadToString());
            // The reply echoes the call id, which IoTMqttServiceCall uses to find its waiting
            // call.
            var reply = new JObject { ["id"] = call["id"] };
            if ((string)call["method"] == "uploadWakeServerInfo")
            {
                // The params value is itself JSON text.
                var info = JObject.Parse((string)call["params"]);
                var bindingCode = (string)info["bindCode"];
                if (_data.Units.Any(u => u.BindingCode == bindingCode))
                {
                    reply["code"] = "000";
                    reply["data"] = new JObject { ["id"] = RegisterWakeServer(e.ClientId, bindingCode) };
                }
                else
                {
                    reply["code"] = "404";
                    reply["message"] = "unknown binding code";
                }
            }
            else
            {
                reply["code"] = "400";
                reply["message"] = "unknown method " + call["method"];
            }

            Send(topic + "reply", reply);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The connection's device becomes the unit's wake server; the same device keeps its id.
        /// </summary>
        private int RegisterWakeServer(string deviceId, string bindingCode)
        {
            // Example: device A gets 1, then device B gets 2. A registers again and keeps 1, with
            // the binding code it sent this time.
            lock (_locker)
            {
                var id = _wakeServers.FirstOrDefault(w => w.Value.DeviceId == deviceId).Key;
                // Ids start at 1, so the default key 0 means this device has no entry yet.
                if (id == 0)
                {
                    id = _wakeServers.Count + 1;
                }

                _wakeServers[id] = new WakeServer { DeviceId = deviceId, BindingCode = bindingCode };
                return id;
            }
        }

        private void Send(string topic, JObject payload)
        {
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload.ToString(Formatting.None))
                .Build();
            // The injection task is discarded, so Send does not wait for delivery.
            _ = _broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "platform" });
        }

        private sealed class WakeServer
        {
            public string DeviceId;
            public string BindingCode;
        }

        #endregion
    }
}
