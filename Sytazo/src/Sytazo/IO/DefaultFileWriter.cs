/*
 * Appends batches of text lines to up to two files, a last-log file and an all-log file, writing
 * each line as UTF-8 followed by CRLF. Each AppendAllLinesAsync call opens both files exclusively
 * in append mode, retrying failed opens and writes, then disposes the streams and checks the
 * all-log size. A running byte count decides when VersionFileHelper.ControlFileVersion is asked to
 * roll the all-log file; it is seeded in the constructor and kept only in this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Sytazo.IO
{
    class DefaultFileWriter : IFileWriter
    {
        public DefaultFileWriter(string lastLogFilePath, string allLogFilePath, long maximumFileSize, int maxSizeRollBackups)
        {
            LastLogFilePath = lastLogFilePath;
            AllLogFilePath = allLogFilePath;
            MaximumFileSize = maximumFileSize;
            MaxSizeRollBackups = maxSizeRollBackups;

            // Seeds the size counter with the existing file's length, so content left by an
            // earlier run counts toward MaximumFileSize; a missing file starts at zero.
            if (!string.IsNullOrEmpty(allLogFilePath) &&
                File.Exists(allLogFilePath))
            {
                CurrentAllLogFileSize = new FileInfo(allLogFilePath).Length;
            }
        }

        private long CurrentAllLogFileSize { get; set; } = 0;

        public string LastLogFilePath { get; }

        public string AllLogFilePath { get; }

        public long MaximumFileSize { get; }

        public int MaxSizeRollBackups { get; }

        public async Task AppendAllLinesAsync(IEnumerable<string> contentList)
        {
            var streamList = new List<FileStream>(2);

            if (!string.IsNullOrEmpty(LastLogFilePath))
            {
                var lastStream = await BuildStream(LastLogFilePath);
                if (lastStream != null)
                {
                    streamList.Add(lastStream);
                }
            }

            if (!string.IsNullOrEmpty(AllLogFilePath))
            {
                var allStream = await BuildStream(AllLogFilePath).ConfigureAwait(false);
                if (allStream != null)
                {
                    streamList.Add(allStream);
                }
            }

            // Both paths are empty, or every open failed after retries: nothing is written and the
            // size check is skipped.
            if (streamList.Count == 0)
            {
                return;
            }

            foreach (var lineStr in contentList)
            {
                var lineByteList = Encoding.UTF8.GetBytes(lineStr);
                // The counter grows once per line by its UTF-8 length, not once per stream, so
                // "abc" adds 3.
                CurrentAllLogFileSize += lineByteList.Length;
                foreach (var stream in streamList)
                {
                    // Each stream gets up to ten attempts; after that the line is dropped for that
                    // stream and the next stream is tried.
                    for (var i = 0; i < MaxRetryCount; i++)
                    {
                        try
                        {
                            await stream.WriteAsync(lineByteList, 0, lineByteList.Length).ConfigureAwait(false);

                            await stream
                                .WriteAsync(LineBreakByteList, 0, LineBreakByteList.Length).ConfigureAwait(false);

                            break;
                        }
                        catch (Exception)
                        {
                            // Math.Max(50, i + 10) is 50 for every i from 0 to 9, so each failure
                            // waits 50 ms.
                            await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(50, i + MaxRetryCount)));
                        }
                    }
                }
            }

            // 写入完成了，尝试关闭所有流
            foreach (var stream in streamList)
            {
                try
                {
                    stream.Dispose();
                }
                catch (Exception)
                {
                }
            }

            LimitFileSize();
        }

        /// <summary>
        /// 控制文件尺寸
        /// </summary>
        private void LimitFileSize()
        {
            if (string.IsNullOrEmpty(AllLogFilePath) ||
                MaximumFileSize <= 0)
            {
                return;
            }

            // For example, a maximum of 1000 and a count of 1200 rolls the file and resets the
            // count to 0; if ControlFileVersion throws, the count stays high and the next call
            // tries again.
            if (CurrentAllLogFileSize < MaximumFileSize)
            {
                return;
            }

            try
            {
                VersionFileHelper.ControlFileVersion(AllLogFilePath,
                    MaxSizeRollBackups);
                CurrentAllLogFileSize = 0;
            }
            catch (Exception)
            {
            }
        }

        private static async Task<FileStream> BuildStream(string filePath)
        {
            for (var i = 0; i < MaxRetryCount; i++)
            {
                try
                {
                    // FileMode.Append creates a missing file and writes at its end; FileShare.None
                    // makes the open fail while another handle holds the file, which the loop
                    // retries.
                    return new FileStream(filePath, FileMode.Append, FileAccess.Write,
                        FileShare.None);
                }
                catch (Exception)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(50, i + MaxRetryCount)));
                }
            }

            // Reached after ten failed opens, about 500 ms of waiting; callers skip a null stream.
            return null;
        }

        private static byte[] LineBreakByteList { get; } = Encoding.UTF8.GetBytes("\r\n");

        private const int MaxRetryCount = 10;
    }
}
