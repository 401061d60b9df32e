/*
 * Adapts one IFileWriter into an ILoggerFileWriter. Log entries are filtered with a predicate,
 * each match is formatted into one line, and all lines are appended in a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sytazo.IO
{
    /// <summary>
    ///     日志记录器的文件写入器的共同基类。
    /// </summary>
    internal class LoggerFileWriter : ILoggerFileWriter
    {
        /// <summary>
        ///     创建一个<see cref="LoggerFileWriter"/>。
        /// </summary>
        /// <param name="fileWriter">日志文件编写器。</param>
        /// <param name="matchFunc">日志信息的匹配器。</param>
        /// <param name="logValuesFormatter">日志转换器。</param>
        public LoggerFileWriter(IFileWriter fileWriter, Func<LogValueContext, bool> matchFunc, ILogValuesFormatter logValuesFormatter)
        {
            FileWriter = fileWriter;
            MatchFunc = matchFunc;
            LogValuesFormatter = logValuesFormatter;
        }

        /// <summary>
        ///     日志文件的编写器。
        /// </summary>
        public IFileWriter FileWriter { get; }

        /// <summary>
        ///     日志信息的匹配器。
        /// </summary>
        private Func<LogValueContext, bool> MatchFunc { get; }

        /// <summary>
        ///     日志的转换器。
        /// </summary>
        public ILogValuesFormatter LogValuesFormatter { get; }

        /// <summary>
        /// Returns the IFileWriter's task directly, so its completion and any failure reach the
        /// caller unchanged.
        /// </summary>
        public Task LogAsync(IEnumerable<LogValueContext> contextList)
        {
            // The query is lazy: matching and Format run only when AppendAllLinesAsync enumerates
            // it, and again if it enumerates it twice. An input that is empty or fully filtered
            // out still calls AppendAllLinesAsync with an empty sequence.
            var lineList = contextList
                .Where(MatchFunc)
                .Select(context => LogValuesFormatter.Format(context));
            return FileWriter.AppendAllLinesAsync(lineList);
        }
    }
}
