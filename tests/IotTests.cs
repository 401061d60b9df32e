using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using IoTLib;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;

namespace WakeOnLanClient.Tests
{
    /// <summary>
    /// HelpUtils' trace id and device info need WMI, so these tests make the calls ConnectIot
    /// makes with a device info of their own. IoT is a single instance and every IotConnect stays
    /// subscribed to it, so the class shares one IotConnect.
    /// </summary>
    [Collection("Platform")]
    public class IotTests
    {
        private static readonly IotConnect Connect = new IotConnect();
        private static readonly HttpClient Http = new HttpClient();
        private readonly PlatformFixture _platform;

        public IotTests(PlatformFixture platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Builds the settings ConnectIot would use from the running server's address and port and
        /// the data file's product credentials. Only the binding code differs between calls; an
        /// unknown code such as 000000 keeps the shared IotConnect from registering.
        /// </summary>
        private ConfigJson Config(string bindingCode) => new ConfigJson
        {
            RigisterUri = _platform.Server.BaseUrl + "/iot-platform-register-service/register",
            ProductKey = _platform.Data.ProductKey,
            ProductSecret = _platform.Data.ProductSecret,
            BrokerHost = _platform.Server.BrokerUrl,
            BrokerVersion = "1.0.0",
            BasicVersion = "1.0.0",
            ServerName = "WOL server test",
            BindingCode = bindingCode
        };

        /// <summary>
        /// Initialises the singleton with the register URL and a device identity made of the given
        /// name plus a fixed serial, then registers with the product key and secret. It returns
        /// false when the platform refuses, as the wrong-secret case shows.
        /// </summary>
        private static bool Register(ConfigJson config, string device)
        {
            IoT.Instance().InitIoT(config.RigisterUri, new[] { device, "memory-serial" });
            return IoT.Instance().RegDeviceToIoT(new IoTProductAuth { productKey = config.ProductKey, productSecret = config.ProductSecret });
        }

        /// <summary>
        /// Connects the singleton to the given broker host; the refusal test passes a second
        /// platform's broker here instead of the one it registered with.
        /// </summary>
        private static void Authenticate(string host)
        {
            IoT.Instance().AuthenticateInIoT(new CliIoTConfig { host = host, version = "1.0.0", deviceName = "WOL server test" });
        }

        /// <summary>
        /// Posts the wake server id and MAC list to the /wake route and returns the reply's sent
        /// count. For example, the count is 1 while that server is connected and 0 once its session
        /// has ended.
        /// </summary>
        private async Task<int> WakeAsync(int wakeServerId, params string[] macs)
        {
            var body = new JObject { ["wakeServerId"] = wakeServerId, ["macs"] = new JArray(macs) };
            var response = await Http.PostAsync(_platform.Server.BaseUrl + "/wake", new StringContent(body.ToString()));
            return (int)JObject.Parse(await response.Content.ReadAsStringAsync())["sent"];
        }

        [Fact]
        public async Task ConnectRegistersTheWakeServerAndStopEndsTheSession()
        {
            Connect.IotConfig = Config(PlatformFixture.BindingCode);
            var id = 0;
            // The handler is removed right after Authenticate, so the id must be raised during
            // Register or Authenticate; if it arrives later, id stays 0 and the id assert fails.
            EventHandler<int> onRemoteId = (s, e) => id = e;
            Connect.RemoteIdEvent += onRemoteId;
            try
            {
                Assert.True(Register(Connect.IotConfig, "connect-pc"));
                Authenticate(Connect.IotConfig.BrokerHost);
            }
            finally
            {
                Connect.RemoteIdEvent -= onRemoteId;
            }

            // The id is the platform's id for this wake server. Listing with the right binding
            // code gives its two boards, and listing with another code gives none.
            var devices = await _platform.NewDmsWebService().GetDeviceNameByCodeAndWakeupServerId(PlatformFixture.BindingCode, id);
            Assert.True(id > 0);
            Assert.Equal(new[] { "1 / Board 101", "2 / Board 102" }, devices.ConvertAll(d => d.DeviceName));
            Assert.Empty(await _platform.NewDmsWebService().GetDeviceNameByCodeAndWakeupServerId("654321", id));

            // The wake trigger reaches only connected wake servers; without MACs it wakes nothing.
            Assert.Equal(1, await WakeAsync(id));
            // The platform may notice the disconnect late, so the loop polls the trigger every 100
            // ms for up to 5 seconds until no server is reached.
            Connect.DisconnectIot();
            var watch = Stopwatch.StartNew();
            while (await WakeAsync(id) > 0 && watch.Elapsed < TimeSpan.FromSeconds(5))
            {
                await Task.Delay(100);
            }

            // This call runs after the loop, so a loop that timed out still fails here instead of
            // passing unnoticed.
            Assert.Equal(0, await WakeAsync(id));
        }

        [Fact]
        public async Task WakeTriggerRaisesAWakeupRequestWithTheMacs()
        {
            // An unknown binding code keeps the shared IotConnect from registering and starting
            // its worker, so no magic packet is sent; this test registers through ServiceCall.
            Connect.IotConfig = Config("000000");
            var config = Config(PlatformFixture.BindingCode);
            var request = new TaskCompletionSource<IoTTslRequest>();
            // The broker's wakeup command reaches the library's request event. TrySetResult keeps
            // a second request from throwing once the task is already set.
            TslReqestCallback onRequest = args => request.TrySetResult((IoTTslRequest)args.TslRequest);
            IoT.Instance().RequestEvent += onRequest;
            try
            {
                Assert.True(Register(config, "wake-pc"));
                Authenticate(config.BrokerHost);
                // IoTTslResponse is a value type, so it is boxed as ValueType for ServiceCall to
                // fill through ref and is unboxed below to read the data.
                ValueType response = new IoTTslResponse();
                // Makes the uploadWakeServerInfo call with the known binding code, which creates a
                // wake server on the platform without the shared IotConnect acting on it.
                Assert.True(IoT.Instance().ServiceCall(new IoTTslBasic { traceId = "wake-pc", version = "1.0.0" },
                    new IoTTslRequest { method = "uploadWakeServerInfo", @params = "{\"name\":\"WOL server test\",\"bindCode\":\"123456\"}" },
                    ref response));
                // The reply data is JSON whose id field is the new wake server's id, the target
                // for the trigger below.
                var id = (int)JObject.Parse(((IoTTslResponse)response).data)["id"];

                Assert.Equal(1, await WakeAsync(id, "00:11:22:33:44:55", "66:77:88:99:AA:BB"));
                // WaitAsync throws TimeoutException if no wakeup request arrives within 5 seconds,
                // which fails the test.
                var wakeup = await request.Task.WaitAsync(TimeSpan.FromSeconds(5));

                Assert.Equal("wakeup", wakeup.method);
                Assert.Equal(new[] { "00:11:22:33:44:55", "66:77:88:99:AA:BB" }, JObject.Parse(wakeup.@params)["macs"].ToObject<string[]>());
            }
            finally
            {
                IoT.Instance().RequestEvent -= onRequest;
                Connect.DisconnectIot();
            }
        }

        [Fact]
        public async Task WrongProductSecretOrRefusedDeviceFails()
        {
            Connect.IotConfig = Config(PlatformFixture.BindingCode);
            var wrongSecret = Config(PlatformFixture.BindingCode);
            wrongSecret.ProductSecret = "not-the-secret";
            Assert.False(Register(wrongSecret, "refused-pc"));

            // A second platform's broker has never registered this device.
            using var otherPlatform = new PlatformServer(PlatformFixture.LoadData());
            // LoadData zeroes both ports, so this second platform runs on free ports of its own
            // next to the fixture's.
            await otherPlatform.StartAsync();
            // Nullable so that Assert.False passes only on a reported false, and fails if no state
            // was ever raised.
            bool? isConnected = null;
            string error = null;
            ConnectStateCallback onState = state => isConnected = state;
            EventHandler<string> onError = (s, e) => error = e;
            IoT.Instance().ConnectStateEvent += onState;
            Connect.ErrorEvent += onError;
            try
            {
                // Registration with the fixture platform succeeds; only authentication at the
                // other broker is expected to fail, raising a false state and the error text.
                Assert.True(Register(Connect.IotConfig, "refused-pc"));
                Authenticate(otherPlatform.BrokerUrl);
            }
            finally
            {
                IoT.Instance().ConnectStateEvent -= onState;
                Connect.ErrorEvent -= onError;
                Connect.DisconnectIot();
            }

            Assert.False(isConnected);
            Assert.Equal("device authentic failed", error);
        }
    }
}
