/*
 * Rotates a log file by number. Existing copies name.1, name.2 and so on each move up one number,
 * a copy whose number has reached the limit is deleted, and finally the current file becomes
 * name.1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sytazo.IO
{
    /// <summary>
    ///     滚动日志文件的辅助静态类。
    /// </summary>
    internal static class VersionFileHelper
    {
        /// <summary>
        ///     处理滚动日志文件的版本。
        /// </summary>
        /// <param name="logFilePath">日志文件路径。</param>
        /// <param name="maxRollBackupFileCount">最大滚动文件数量。</param>
        public static void ControlFileVersion(string logFilePath, int maxRollBackupFileCount)
        {
            var logName = Path.GetFileName(logFilePath);
            // The pattern also matches non-numeric suffixes such as name.bak, which
            // ParserLogFileNameList drops.
            var versionFileList = Directory.GetFiles(Path.GetDirectoryName(logFilePath), logName + ".*");
            var logFileList = ParserLogFileNameList(versionFileList).ToList();
            // Sorts by version, highest first, so name.2 moves to name.3 before name.1 moves to
            // name.2; ascending order would collide with a file not yet moved.
            logFileList.Sort((versionFile1, versionFile2) => versionFile1.Version.CompareTo(versionFile2.Version) * -1);
            foreach (var logFile in logFileList)
            {
                var version = logFile.Version;
                var logFilePathVersion = logFile.LogFilePath;
                try
                {
                    // E.g. with a limit of 3, name.3 is deleted, name.2 becomes name.3 and name.1
                    // becomes name.2; then the log itself becomes name.1.
                    if (version >= maxRollBackupFileCount)
                    {
                        File.Delete(logFilePathVersion);
                        continue;
                    }
                    File.Move(logFilePathVersion, $"{logFilePath}.{version + 1}");
                }
                catch (Exception)
                {
                    //吞掉异常，防止流程中断。
                    continue;
                }
            }
            // Sits outside the try, so a failure here, for instance name.1 still existing because
            // its own move failed, propagates to the caller.
            File.Move(logFilePath, logFilePath + ".1");
        }

        private static IEnumerable<(int Version, string LogFilePath)> ParserLogFileNameList(string[] logFileList)
        {
            foreach (var logFilePath in logFileList)
            {
                // The text after the last dot is taken as the version; a path ending in a dot or
                // with a non-integer suffix is skipped.
                var versionIndex = logFilePath.LastIndexOf(".", StringComparison.Ordinal);
                if (versionIndex >= 0 && versionIndex != logFilePath.Length - 1 &&
                    int.TryParse(logFilePath.Substring(versionIndex + 1), out var version))
                {
                    yield return (version, logFilePath);
                }
            }
        }
    }
}
