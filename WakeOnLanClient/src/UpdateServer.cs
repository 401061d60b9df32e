/*
 * Runs an endless background loop that asks the OTA service for a newer installer, downloads it
 * into a Temp folder under the user's roaming application data, checks its MD5 and launches it.
 * The current assembly version and the MAC of the first active Ethernet adapter are read once in
 * Start and sent with every check. After each pass, whether it succeeded or not, the loop sleeps
 * for the number of hours in the UpdateTime app setting, four by default. The isDownloading flag
 * skips the check while a download is in progress, and it is cleared again on failure.
 */
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Neon.Downloader;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using Sytazo.IO;

namespace WakeOnLanClient
{
    public class UpdateServer
    {
        public bool EnableDownload { get; set; }

        public EventHandler<string> DownloadCompleted;
        private bool isDownloading = false;
        /// <summary>
        /// Download errors are reported through OnError and logged by OnDownloadError.
        /// </summary>
        private readonly IDownloader _downloader = new DownloaderClient();


        public UpdateServer()
        {
            _downloader.OnError += OnDownloadError;
        }

        private void OnDownloadError(Exception ex)
        {
            Log.Fatal("唤醒服务安装包下载错误:" + ex.Message);
        }

        /// <summary>
        /// Returns the MAC of the first Ethernet adapter that is up, as hex digits with no
        /// separators, or an empty string if there is none; wireless adapters are not considered.
        /// </summary>
        private string GetMacAddress()
        {
            string macAddress=string.Empty;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddress = nic.GetPhysicalAddress().ToString();
                    break;
                }
            }
            return macAddress;
        }
        
        public void Start()
        {
            var fileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Norverex WOL\\Temp\\");
            try
            {
                // A failure to create the folder is ignored, and the loop still starts.
                Directory.CreateDirectory(fileDir);
            }
            catch
            {
                
            }
            
            var version = GetVersion();
            var mac = GetMacAddress();
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        // While a download is in progress, the check is skipped and the loop only
                        // waits for the next pass.
                        if (isDownloading == false)
                        {
                            Log.Info($"OTA: 开始检查唤醒服务新版本，当前版本信息：{version}，当前设备MAC：{mac}");
                            var otaData = await OtaWebService.Instance.GetUpdateData(version, mac);

                            Log.Info($"OTA: 检查完成，是否有新版本：{otaData.HasUpdate}，版本：{otaData.VersionCode}，文件大小：{otaData.FileSize}，升级内容：{otaData.UpdateDesc}");
                            if (otaData.HasUpdate)
                            {
                                string fileName = $"WakeOnLanServiceSetup_{otaData.VersionCode}.exe";
                                var saveFilePath = Path.Combine(fileDir, fileName);
                                // An installer already on disk for that version is neither
                                // downloaded nor installed again; one that failed the MD5 check
                                // was deleted, so it is fetched again on a later pass.
                                if (!File.Exists(saveFilePath))
                                {
                                    Log.Info($"OTA: 开始下载新版本：{saveFilePath}，当前版本信息：{version}");
                                    isDownloading = true;
                                    await Download(otaData.DownloadUrl, fileDir, fileName);
                                    // Reset after the awaited download; if the download throws,
                                    // the catch below resets the flag instead.
                                    isDownloading = false;

                                    Log.Info($"OTA: 开始安装新版本：{saveFilePath}");
                                    InstallWakeService(saveFilePath, otaData.FileMd5);
                                }
                                else
                                {
                                    Log.Info($"OTA: 新版本已经存在：{fileName}");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in the check, download or install skips to the wait below,
                        // so one bad pass does not end the loop.
                        isDownloading = false;
                        Log.Fatal("OTA获取版本失败:" + e.Message);
                    }

                    var hourstrFromConfig = App.GetAppSetting("UpdateTime");
                    double hourfFromConfig = 4;
                    // A missing or non-numeric setting falls back to four hours; fractions are
                    // allowed, e.g. 0.5 gives 1,800,000 ms.
                    if (!double.TryParse(hourstrFromConfig, out hourfFromConfig))
                    {
                        hourfFromConfig = 4;
                    }
                    // Hours become milliseconds, e.g. 4 gives 14,400,000 ms.
                    int delayTime = (int) Math.Floor(hourfFromConfig * 60 * 60 * 1000); //默认4小时检查一次
                    Log.Info($"OTA: {hourfFromConfig}小时后将再次检查版本信息，当前版本信息：{version}");
                    await Task.Delay(delayTime);
                }
            });
        }

        private void InstallWakeService(string filePath, string fileMd5)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    Log.Info($"OTA: 安装新版本失败：" + filePath + " 不存在");
                    return;
                }

                // Only an installer whose MD5 is the update data's fileMd5 runs; any other is
                // deleted, so the next check downloads it again.
                string downloadedMd5;
                using (var stream = File.OpenRead(filePath))
                {
                    downloadedMd5 = Convert.ToHexString(MD5.HashData(stream));
                }
                if (!string.Equals(downloadedMd5, fileMd5, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Fatal($"OTA: 安装新版本失败：" + filePath + " MD5校验失败");
                    File.Delete(filePath);
                    return;
                }

                // /S is passed to the installer and no window is created; the process is not
                // waited on, so this method returns once it has started.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    UseShellExecute = false,
                    FileName = filePath,
                    CreateNoWindow = true,
                    Arguments = "/S"
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception e)
            {
                Log.Fatal("安装唤醒服务异常:" + e.Message);
            }
        }

        /// <summary>
        /// 下载升级包
        /// </summary>
        /// <param name="downloadUrl">下载地址</param>
        /// <param name="dir">目标文件保存目录</param>
        private async Task Download(string downloadUrl, string dir,string fileName)
        {
            // Saves the file as fileName inside dir; the caller builds the same path to find the
            // file afterwards.
            await _downloader.DownloadToFileAsync(downloadUrl, fileName, dir);
        }

        private string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
