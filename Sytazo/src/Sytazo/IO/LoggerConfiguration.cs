/*
 * Collects the paths of three pairs of log files (fatal, message, info), their formatters, the
 * rollover size settings and disposer callbacks, and turns them into ILoggerFileWriter instances
 * in Build. Each path setter stores non-empty values as full paths. SetLogFolder fills any
 * still-null path with a default file name under one folder, and SetCommonLogValuesFormatter fills
 * any still-null per-category formatter. Build reads all of these once, so paths and formatters
 * must be set before it is called. Build creates the folders, deletes the existing "last" files,
 * builds one level-filtered LoggerFileWriter per configured pair, then appends any custom writers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Sytazo.IO
{
    /// <summary>
    ///     日志记录配置。
    /// </summary>
    public class LoggerConfiguration
    {
        /// <summary>
        ///     {Fatal}日志文件配置。
        /// </summary>
        private string _lastFatalLoggerFile;

        /// <summary>
        ///     {Fatal}全日志文件配置。
        /// </summary>
        private string _allFatalLoggerFile;

        /// <summary>
        ///     {Message}日志文件配置。
        /// </summary>
        private string _lastMessageLoggerFile;

        /// <summary>
        ///     {Message}全日志文件配置。
        /// </summary>
        private string _allMessageLoggerFile;

        /// <summary>
        ///     {Info}日志文件配置。
        /// </summary>
        private string _lastInfoLoggerFile;

        /// <summary>
        ///     {Info}全日志文件配置。
        /// </summary>
        private string _allInfoLoggerFile;

        /// <summary>
        ///     文件的最大大小，到达最大大小的时候，将会生成一个新文件。为 <code>-1</code> 表示没有限制。
        /// </summary>
        public long DefaultMaximumFileSize { get; set; } = -1;

        /// <summary>
        ///     日志记录释放器的配置列表。
        /// </summary>
        internal List<Action<ILoggerDisposer>> LoggerDisposerConfigurationList { get; } = new List<Action<ILoggerDisposer>>();

        /// <summary>
        ///     创建一个<see cref="LoggerConfiguration"/>。
        /// </summary>
        public LoggerConfiguration()
        {
        }

        /// <summary>
        ///     创建一个<see cref="LoggerConfiguration"/>。
        /// </summary>
        /// <param name="logFolder">设置日志文件所在目录。</param>
        public LoggerConfiguration(string logFolder) => SetLogFolder(logFolder);

        /// <summary>
        ///     记录器写入器列表。
        /// </summary>
        /// <remarks>
        ///     当你完成上述某种日志文件存储形式时，请将这些存储形式加入此列表，这样其他的开发者就能使用你完成的日志存储形式来记录日志信息了。
        /// </remarks>
        public List<ILoggerFileWriter> LoggerFileWriterList { get; set; }

        /// <summary>
        ///     通用的日志转换器。
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         对同一个文件，有一种日志转换器就够了，不需要但是可以为不同的<see cref="LogLevel"/>设置不同的转换器。
        ///     </para>
        ///     <para>
        ///         日志转换器有且只有一个。请在开始的时候设置好此属性。
        ///     </para>
        /// </remarks>
        public ILogValuesFormatter CommonLogValuesFormatter { get; private set; }

        /// <summary>
        ///     日志文件所在目录。
        /// </summary>
        /// <remarks>
        ///     当设置此属性，日志文件配置中的相对路径都会变为<see cref="LogFolder"/>目录下的日志文件。
        /// </remarks>
        public string LogFolder { get; private set; }

        /// <summary>
        ///     只有最新一次致命错误的日志文件。
        /// </summary>
        public string LastFatalLoggerFile
        {
            get => _lastFatalLoggerFile;
            // Non-empty values are stored as full paths; null and empty are stored as they are,
            // and Build treats both as unset.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // GetFullPath resolves a relative value against the process's current
                    // directory, e.g. "logs/a.txt" with current directory /app becomes
                    // /app/logs/a.txt; an absolute value comes back normalised.
                    value = Path.GetFullPath(value);
                }

                _lastFatalLoggerFile = value;
            }
        }

        /// <summary>
        ///     所有的致命错误的日志文件。
        /// </summary>
        public string AllFatalLoggerFile
        {
            get => _allFatalLoggerFile;
            set
            {
                // Same rule as LastFatalLoggerFile: a full path for non-empty values, null or
                // empty kept as is.
                if (!string.IsNullOrEmpty(value))
                {
                    value = Path.GetFullPath(value);
                }

                _allFatalLoggerFile = value;
            }
        }

        /// <summary>
        ///     对于致命日志，需要用到的日志转换器。
        /// </summary>
        public ILogValuesFormatter FatalLogValuesFormatter { get; set; }

        /// <summary>
        ///     只有最新一次重要消息的日志文件。
        /// </summary>
        public string LastMessageLoggerFile
        {
            get => _lastMessageLoggerFile;
            set
            {
                // Same normalisation as the other path setters; an empty string stays empty and so
                // counts as unset in Build.
                if (!string.IsNullOrEmpty(value))
                {
                    value = Path.GetFullPath(value);
                }

                _lastMessageLoggerFile = value;
            }
        }

        /// <summary>
        ///     所有的重要消息的日志文件。
        /// </summary>
        public string AllMessageLoggerFile
        {
            get => _allMessageLoggerFile;
            set
            {
                // Non-empty values become full paths; null and empty pass through unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    value = Path.GetFullPath(value);
                }

                _allMessageLoggerFile = value;
            }
        }

        /// <summary>
        ///     对于重要的消息日志，需要用到的日志转换器。
        /// </summary>
        public ILogValuesFormatter MessageLogValuesFormatter { get; set; }

        /// <summary>
        ///     只有最新一次提示信息的日志文件。
        /// </summary>
        public string LastInfoLoggerFile
        {
            get => _lastInfoLoggerFile;
            set
            {
                // Same full-path normalisation; a null value here lets SetLogFolder later fill in
                // its default.
                if (!string.IsNullOrEmpty(value))
                {
                    value = Path.GetFullPath(value);
                }

                _lastInfoLoggerFile = value;
            }
        }

        /// <summary>
        ///     所有的提示信息的日志文件。
        /// </summary>
        public string AllInfoLoggerFile
        {
            get => _allInfoLoggerFile;
            set
            {
                // Same normalisation as the other five path setters.
                if (!string.IsNullOrEmpty(value))
                {
                    value = Path.GetFullPath(value);
                }

                _allInfoLoggerFile = value;
            }
        }

        /// <summary>
        ///     对于提示信息日志，需要用到的日志转换器。
        /// </summary>
        public ILogValuesFormatter InfoLogValuesFormatter { get; set; }

        /// <summary>
        ///     指示每个“回滚”文件（如果有）需要的最大“回滚文件大小” (字节数)。 此参数通常被指定为 10MB 或 10*1024*1024, 这等于 10485760 字节。
        /// </summary>
        /// <remarks>
        ///     当<see cref="DefaultMaximumFileSize"/>不等于<code>-1</code>时才有效。
        /// </remarks>
        public int DefaultMaxSizeRollBackups { get; set; }

        /// <summary>
        ///     文件的字符编码。
        /// </summary>
        public Encoding DefaultEncoding { get; } = Encoding.UTF8;

        /// <summary>
        ///     根据当前的配置构造日志文件写入器。
        /// </summary>
        /// <returns>返回所有构造好的日志文件写入器。</returns>
        internal List<ILoggerFileWriter> Build()
        {
            // Runs first so every configured file has an existing parent folder before the "last"
            // files are deleted and the writers are built; null and empty entries are skipped
            // inside CreateLogFileFolder.
            CreateLogFileFolder(LastFatalLoggerFile, AllFatalLoggerFile, LastMessageLoggerFile, AllMessageLoggerFile,
                LastInfoLoggerFile, AllInfoLoggerFile);
            // Only the "last" files are deleted, so each Build starts them empty, while the "all"
            // files are left in place.
            DeleteWhenFileExists(LastFatalLoggerFile, LastMessageLoggerFile, LastInfoLoggerFile);
            var loggerFileWriterList = new List<ILoggerFileWriter>();
            if (CommonLogValuesFormatter == null)
            {
                // A missing common formatter falls back to DefaultLogValuesFormatter, so the call
                // below never receives null.
                CommonLogValuesFormatter = new DefaultLogValuesFormatter();
            }
            // Called even when a common formatter was already set, because it also fills any
            // per-category formatter that is still null; a formatter assigned directly to, say,
            // FatalLogValuesFormatter is kept.
            SetCommonLogValuesFormatter(CommonLogValuesFormatter);

            // A writer is built when either path of the pair is non-empty; the other path may be
            // null or empty and is passed on as it is.
            if (IsNotAllNull(LastFatalLoggerFile, AllFatalLoggerFile))
            {
                // The fatal writer accepts only Critical entries.
                var loggerFileWriter = new LoggerFileWriter(BuildFileWriter(LastFatalLoggerFile, AllFatalLoggerFile),
                    context => context.LogLevel == LogLevel.Critical, FatalLogValuesFormatter);
                loggerFileWriterList.Add(loggerFileWriter);
            }

            if (IsNotAllNull(LastMessageLoggerFile, AllMessageLoggerFile))
            {
                // The message writer accepts Warning, Error and Critical, so a Critical entry goes
                // to both the fatal and the message files when both are configured.
                var loggerFileWriter = new LoggerFileWriter(BuildFileWriter(LastMessageLoggerFile, AllMessageLoggerFile),
                    context => context.LogLevel == LogLevel.Error || context.LogLevel == LogLevel.Warning ||
                               context.LogLevel == LogLevel.Critical, MessageLogValuesFormatter);
                loggerFileWriterList.Add(loggerFileWriter);
            }

            if (IsNotAllNull(LastInfoLoggerFile, AllInfoLoggerFile))
            {
                // The info writer accepts only Information, so Trace, Debug and None entries match
                // none of the built-in writers.
                var loggerFileWriter = new LoggerFileWriter(BuildFileWriter(LastInfoLoggerFile, AllInfoLoggerFile),
                    context => context.LogLevel == LogLevel.Information, InfoLogValuesFormatter);
                loggerFileWriterList.Add(loggerFileWriter);
            }

            // Custom writers come after the built-in ones, and a null list adds none. They are
            // copied into the new list, so later changes to LoggerFileWriterList do not alter the
            // returned list, though the writer objects are shared.
            if (LoggerFileWriterList != null)
            {
                loggerFileWriterList.AddRange(LoggerFileWriterList);
            }

            // A new list is returned on every call, each holding fresh built-in writers.
            return loggerFileWriterList;
        }

        /// <summary>
        ///     构造一个文件编写器。
        /// </summary>
        /// <remarks>
        ///     所有的文件读写方法都在该文件编写器中完成。
        ///     这里请强制开发者只有一种办法，再需要的时候可以修改该类型。
        /// </remarks>
        /// <param name="lastLogFilePath">上一个日志文件。</param>
        /// <param name="allLogFilePath">所有日志文件。</param>
        /// <returns>返回一个文件编写器。</returns>
        private IFileWriter BuildFileWriter(string lastLogFilePath, string allLogFilePath)
        {
            // All three pairs share the same DefaultMaximumFileSize and DefaultMaxSizeRollBackups.
            return new DefaultFileWriter(lastLogFilePath, allLogFilePath, DefaultMaximumFileSize,
                DefaultMaxSizeRollBackups);
        }

        /// <summary>
        /// True when at least one string is non-empty; two null or empty strings give false.
        /// </summary>
        private static bool IsNotAllNull(string str1, string str2) => !string.IsNullOrEmpty(str1) || !string.IsNullOrEmpty(str2);

        private void DeleteWhenFileExists(params string[] logFilePathList)
        {
            foreach (var item in logFilePathList)
            {
                // Null or empty entries stand for unset files and are skipped.
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                // The existence check avoids calling File.Delete on a missing path; a file that is
                // locked still makes Delete throw out of Build.
                if (File.Exists(item))
                {
                    File.Delete(item);
                }
            }
        }

        /// <summary>
        ///     批量创建日志文件所在的文件夹。
        /// </summary>
        private void CreateLogFileFolder(params string[] logFilePathList)
        {
            // Empty paths are dropped and Distinct collapses shared folders, e.g. six files in one
            // folder create it only once.
            var directoryNameList = logFilePathList
                .Where(temp => !string.IsNullOrEmpty(temp))
                .Select(Path.GetDirectoryName).Distinct().ToList();

            foreach (var directoryName in directoryNameList)
            {
                // Directory.CreateDirectory does nothing when the folder already exists, so
                // repeated Builds are harmless here.
                Directory.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        ///     设置日志文件的所在目录。
        /// </summary>
        /// <remarks>
        ///     <para>设置<see cref="LogFolder"/>之后，将会把该目录下的以下文件们作为日志文件：</para>
        ///     <para><see cref="LastFatalLoggerFile"/> = <code>此目录/last_fatal.txt</code>。</para>
        ///     <para><see cref="AllFatalLoggerFile"/> = <code>此目录/all_fatal.txt</code>。</para>
        ///     <para><see cref="LastMessageLoggerFile"/> = <code>此目录/last_message.txt</code>。</para>
        ///     <para><see cref="AllMessageLoggerFile"/> = <code>此目录/all_message.txt</code>。</para>
        ///     <para><see cref="LastInfoLoggerFile"/> = <code>此目录/last_info.txt</code>。</para>
        ///     <para><see cref="AllInfoLoggerFile"/> = <code>此目录/all_info.txt</code>。</para>
        /// </remarks>
        /// <param name="logFolder">日志文件所在目录。</param>
        /// <returns>返回自己，方便极简风格的书写。</returns>
        public LoggerConfiguration SetLogFolder(string logFolder)
        {
            // The folder is normalised once, and that full path is used for every default below.
            LogFolder = logFolder = Path.GetFullPath(logFolder);
            // Only null paths are replaced: a path set earlier, or an empty string, is kept.
            // Setting a path before this call keeps it, and setting it after replaces the default.
            if (LastFatalLoggerFile == null)
            {
                // E.g. folder "logs" with current directory /app gives /app/logs/last_fatal.txt,
                // which the setter's GetFullPath leaves unchanged.
                LastFatalLoggerFile = Path.Combine(logFolder, "last_fatal.txt");
            }
            if (AllFatalLoggerFile == null)
            {
                AllFatalLoggerFile = Path.Combine(logFolder, "all_fatal.txt");
            }
            if (LastMessageLoggerFile == null)
            {
                LastMessageLoggerFile = Path.Combine(logFolder, "last_message.txt");
            }
            if (AllMessageLoggerFile == null)
            {
                AllMessageLoggerFile = Path.Combine(logFolder, "all_message.txt");
            }
            if (LastInfoLoggerFile == null)
            {
                LastInfoLoggerFile = Path.Combine(logFolder, "last_info.txt");
            }
            if (AllInfoLoggerFile == null)
            {
                AllInfoLoggerFile = Path.Combine(logFolder, "all_info.txt");
            }
            // Returning this allows chained calls, e.g. new
            // LoggerConfiguration().SetLogFolder(...).ConfigureLoggerDisposer(...).
            return this;
        }

        /// <summary>
        /// Replaces CommonLogValuesFormatter but fills only the per-category formatters that are
        /// still null, so after two calls those slots keep the first formatter. Passing null leaves
        /// the common formatter null until Build substitutes the default.
        /// </summary>
        public LoggerConfiguration SetCommonLogValuesFormatter(ILogValuesFormatter logValuesFormatter)
        {
            CommonLogValuesFormatter = logValuesFormatter;
            if (FatalLogValuesFormatter == null)
            {
                FatalLogValuesFormatter = logValuesFormatter;
            }
            if (MessageLogValuesFormatter == null)
            {
                MessageLogValuesFormatter = logValuesFormatter;
            }
            if (InfoLogValuesFormatter == null)
            {
                InfoLogValuesFormatter = logValuesFormatter;
            }
            return this;
        }

        public LoggerConfiguration ConfigureLoggerDisposer(Action<ILoggerDisposer> action)
        {
            // Actions are appended in call order; the same action added twice is stored twice.
            LoggerDisposerConfigurationList.Add(action);
            return this;
        }
    }
}
