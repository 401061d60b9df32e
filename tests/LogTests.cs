/*
 * Tests the static Log facade: which files each level is routed to, entries logged before
 * configuration, size-based rotation of the all-file, the time stamp format and the refusal of a
 * second configuration. Each test that configures Log captures the disposer and awaits
 * NotifyAndWaitLoggerDisposedAsync before reading any file, because the asserts need every entry
 * already written.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Sytazo.IO;
using Xunit;

namespace WakeOnLanClient.Tests
{
    /// <summary>
    /// Log is static: every test that configures it lives in this class, which runs its tests one
    /// at a time, and each test hands the logger back through the disposer.
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// A new GUID folder per test, since xUnit creates a class instance for each test, so no
        /// test reads another's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wol-log-" + Guid.NewGuid().ToString("N"));

        private ILoggerDisposer Configure(LoggerConfiguration configuration)
        {
            ILoggerDisposer disposer = null;
            // The disposer is set only if the callback runs during Log.Configure; otherwise this
            // method returns null and the await in the test throws.
            Log.Configure(configuration.ConfigureLoggerDisposer(d => disposer = d));
            return disposer;
        }

        private string Read(string file) => File.ReadAllText(Path.Combine(_folder, file));

        [Fact]
        public async Task EachLevelLandsInTheFilesItIsRoutedTo()
        {
            var disposer = Configure(new LoggerConfiguration(_folder));

            Log.Info("info line");
            Log.Error("error line");
            Log.Fatal("fatal line");
            await disposer.NotifyAndWaitLoggerDisposedAsync();

            // Info goes only to the info files. Error reaches the message file but not the fatal
            // file. Fatal reaches both the fatal file and the message file.
            Assert.Contains("info line", Read("last_info.txt"));
            Assert.Contains("info line", Read("all_info.txt"));
            Assert.DoesNotContain("info line", Read("all_message.txt"));
            Assert.DoesNotContain("info line", Read("all_fatal.txt"));
            Assert.Contains("error line", Read("all_message.txt"));
            Assert.DoesNotContain("error line", Read("all_fatal.txt"));
            Assert.Contains("fatal line", Read("all_fatal.txt"));
            Assert.Contains("fatal line", Read("last_message.txt"));
        }

        [Fact]
        public async Task EntryLoggedBeforeConfigureIsWrittenOnceConfigured()
        {
            // Written while Log has no configuration; the assert shows the entry is held and then
            // written to all_message.txt once Configure runs.
            Log.Warn("logged before configure");

            var disposer = Configure(new LoggerConfiguration(_folder));
            await disposer.NotifyAndWaitLoggerDisposedAsync();

            Assert.Contains("logged before configure", Read("all_message.txt"));
        }

        [Fact]
        public async Task AllFileRotatesPastTheMaximumSize()
        {
            // With a 200 limit and 3 backups, the first line alone is over 200 characters, so the
            // all-file rolls to all_info.txt.1 before the short line arrives.
            var disposer = Configure(new LoggerConfiguration(_folder) { DefaultMaximumFileSize = 200, DefaultMaxSizeRollBackups = 3 });

            Log.Info("a line longer than the limit " + new string('x', 200));
            // The pause lets the long line be written and rolled before the short one is logged.
            await Task.Delay(500);
            Log.Info("short");
            await disposer.NotifyAndWaitLoggerDisposedAsync();

            // The short line comes in its own batch after the rotation: the count starts again,
            // so it stays in the all-file and the long line stays in ".1".
            Assert.Contains("a line longer than the limit", Read("all_info.txt.1"));
            Assert.Contains("short", Read("all_info.txt"));
        }

        [Fact]
        public void LineIsStampedOnA24HourClock()
        {
            var context = new LogValueContext(LogLevel.Information, "line");

            // HH gives a 24-hour hour, so 1 pm shows as 13, not 01. The stamp is formatted from
            // the context's own DateTime, so the check cannot race the clock.
            Assert.StartsWith($"[{context.DateTime:yyyy-MM-dd HH:mm:ss,fff}][", context.ToString());
        }

        [Fact]
        public async Task SecondConfigureWithoutDisposerThrows()
        {
            var disposer = Configure(new LoggerConfiguration(_folder));
            try
            {
                // Log is still configured here, so the call throws; the finally still releases the
                // first configuration so that later tests can configure.
                Assert.Throws<InvalidOperationException>(() => Log.Configure(new LoggerConfiguration(_folder)));
            }
            finally
            {
                await disposer.NotifyAndWaitLoggerDisposedAsync();
            }
        }
    }
}
