/*
 * Adds a program to the Windows firewall's allowed list by running netsh in a hidden window and
 * waiting for it to exit. A path that does not exist returns without doing anything.
 */
using System.Diagnostics;
using System.IO;

namespace WakeOnLanClient
{
    public static class Firewall
    {
        public static void AddAppToFirewall(string appPath)
        {
            if (!File.Exists(appPath))
            {
                return;
            }
            // The rule name is the file name without its extension, so Client.exe gives Client.
            string appName = Path.GetFileNameWithoutExtension(appPath);

            var processStartInfo = new ProcessStartInfo
            {
                FileName = "netsh",
                Arguments = $"firewall add allowedprogram program=\"{appPath}\" name=\"{appName}\" profile=\"ALL\"",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            using var process = Process.Start(processStartInfo);
            process.WaitForExit();
        }
    }
}
