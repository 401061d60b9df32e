/*
 * Runs the gateway and update clients against the in-process platform from PlatformFixture. The
 * tests cover the unit check, the IoT address lookup, the refusal of a wrong email, binding code
 * or app secret, and the update check with the installer download. Expected values come from the
 * fixture's constants and loaded data, so they follow the platform.json the tests run with.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Neon.Downloader;
using Xunit;

namespace WakeOnLanClient.Tests
{
    /// <summary>
    /// Joining the Platform collection gives these tests the one shared fixture server, and they do
    /// not run in parallel with the other tests in that collection.
    /// </summary>
    [Collection("Platform")]
    public class GatewayTests
    {
        private readonly PlatformFixture _platform;

        public GatewayTests(PlatformFixture platform)
        {
            _platform = platform;
        }

        [Fact]
        public async Task ConnectChecksTheUnitAndGetsTheIotAddresses()
        {
            var dms = _platform.NewDmsWebService();

            await dms.GetAreaId(PlatformFixture.AdminEmail);
            var check = await dms.CheckUnitCodeAndAdminEmail(PlatformFixture.AdminEmail, PlatformFixture.BindingCode);
            var iot = await dms.GetWakeIotAddress();

            Assert.True(check.IsExist);
            Assert.Equal("Example School", check.Name);
            Assert.Equal(_platform.Server.BaseUrl, iot.RegisterUrl);
            Assert.Equal(_platform.Server.BrokerUrl, iot.BrokerUrl);
            Assert.Equal(_platform.Data.ProductKey, iot.ProductKey);
        }

        [Fact]
        public async Task WrongEmailOrBindingCodeIsAMismatch()
        {
            var dms = _platform.NewDmsWebService();

            var wrongEmail = await dms.CheckUnitCodeAndAdminEmail("it@office.example", PlatformFixture.BindingCode);
            var wrongCode = await dms.CheckUnitCodeAndAdminEmail(PlatformFixture.AdminEmail, "654321");

            Assert.False(wrongEmail.IsExist);
            Assert.False(wrongCode.IsExist);
        }

        [Fact]
        public async Task WrongAppSecretFailsTheSignCheck()
        {
            // This client differs from a working one only in its app secret. The assert expects
            // null, not a result with IsExist false as a wrong email or code gives.
            var dms = _platform.NewDmsWebService("not-the-secret");

            Assert.Null(await dms.CheckUnitCodeAndAdminEmail(PlatformFixture.AdminEmail, PlatformFixture.BindingCode));
        }

        [Fact]
        public async Task OlderVersionGetsTheInstallerAndCurrentVersionNoUpdate()
        {
            var ota = new OtaWebService { Host = _platform.Server.BaseUrl, AppSecret = "<OTA_APP_SECRET>" };
            // A new folder per run, named from a GUID, so the downloaded setup.exe cannot meet a
            // file left by an earlier run.
            var folder = Path.Combine(Path.GetTempPath(), "wol-ota-" + Guid.NewGuid().ToString("N"));

            var update = await ota.GetUpdateData("1.0.0.0", "001122334455");
            await new DownloaderClient().DownloadToFileAsync(update.DownloadUrl, "setup.exe", folder);
            // Asking with the release's own version code is the equal case of the same comparison,
            // and it must report no update.
            var current = await ota.GetUpdateData(_platform.Data.Release.VersionCode, "001122334455");

            Assert.True(update.HasUpdate);
            // A byte-for-byte match shows the download URL serves the release file itself.
            Assert.Equal(File.ReadAllBytes(_platform.Data.Release.File), File.ReadAllBytes(Path.Combine(folder, "setup.exe")));
            Assert.False(current.HasUpdate);
        }
    }
}
