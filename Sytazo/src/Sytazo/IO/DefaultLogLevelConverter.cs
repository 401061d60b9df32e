/*
 * Maps each LogLevel member to the short label used in log text, for example Critical to "Fatal"
 * and Warning to "Warn"; any value outside the listed members yields an empty string.
 */
namespace Sytazo.IO
{
    /// <summary>
    /// 当前使用的日志语言的转换器
    /// </summary>
    public static class DefaultLogLevelConverter
    {
        /// <summary>
        /// 将 <see cref="LogLevel"/> 转换成文本形式
        /// </summary>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        public static string LogLevelToText(LogLevel logLevel)
        {
            return logLevel switch
            {
                LogLevel.Critical => "Fatal",
                LogLevel.Error => "Error",
                LogLevel.Warning => "Warn",
                LogLevel.Information => "Info",
                LogLevel.Debug => "Debug",
                LogLevel.Trace => "Trace",
                LogLevel.None => "None",
                _ => string.Empty,
            };
        }
    }
}
