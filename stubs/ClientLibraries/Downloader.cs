// Stand-in for the Neon.Downloader client library (not served by any registry here): the members
// UpdateServer calls, downloading over HttpClient. Not the library's own code.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Neon.Downloader
{
    public interface IDownloader
    {
        /// <summary>
        /// Raised with the failure when a download does not complete.
        /// </summary>
        event Action<Exception> OnError;

        /// <summary>
        /// Downloads url into directory/fileName.
        /// </summary>
        Task DownloadToFileAsync(string url, string fileName, string directory);
    }

    public class DownloaderClient : IDownloader
    {
        private static readonly HttpClient Client = new HttpClient();

        public event Action<Exception> OnError;

        public async Task DownloadToFileAsync(string url, string fileName, string directory)
        {
            var path = Path.Combine(directory, fileName);
            try
            {
                Directory.CreateDirectory(directory);
                using (var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    using (var file = File.Create(path))
                    {
                        await response.Content.CopyToAsync(file);
                    }
                }
            }
            catch (Exception ex)
            {
                // A partial file must not pass for a finished download.
                File.Delete(path);
                OnError?.Invoke(ex);
            }
        }
    }
}
