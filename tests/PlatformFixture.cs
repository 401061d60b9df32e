using System;
using System.IO;
using System.Threading.Tasks;
using Platform;
using Xunit;

namespace WakeOnLanClient.Tests
{
    /// <summary>
    /// One platform stand-in, in process on free loopback ports, for the tests that talk to the
    /// cloud. They share a collection, so they never run at the same time as each other.
    /// </summary>
    public sealed class PlatformFixture : IAsyncLifetime
    {
        public const string BindingCode = "123456";
        public const string AdminEmail = "admin@school.example";

        public PlatformData Data { get; } = LoadData();

        public PlatformServer Server { get; private set; }

        public static PlatformData LoadData()
        {
            var data = PlatformData.Load(Path.Combine(AppContext.BaseDirectory, "platform.json"));
            data.HttpPort = 0;
            data.MqttPort = 0;
            return data;
        }

        /// <summary>
        /// The gateway client as MainWindow sets it up with no test switch.
        /// </summary>
        public DmsWebService NewDmsWebService(string appSecret = "<APP_SECRET>")
        {
            return new DmsWebService { Host = Server.BaseUrl, Module = "ifp-remotex-platform", AppSecret = appSecret };
        }

        public async Task InitializeAsync()
        {
            Server = new PlatformServer(Data);
            await Server.StartAsync();
        }

        public Task DisposeAsync()
        {
            Server.Dispose();
            return Task.CompletedTask;
        }
    }

    [CollectionDefinition("Platform")]
    public class PlatformCollection : ICollectionFixture<PlatformFixture>
    {
    }
}
