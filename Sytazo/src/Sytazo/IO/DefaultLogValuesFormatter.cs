/*
 * Formats a log entry as the context's ToString result, with a null result replaced by an empty
 * string.
 */
namespace Sytazo.IO
{
    /// <summary>
    /// 默认的日志值格式化器。
    /// 其功能是将输入值转换成字符串。
    /// </summary>
    class DefaultLogValuesFormatter : ILogValuesFormatter
    {
        /// <inheritdoc />
        public string Format(in LogValueContext context)
        {
            return context.ToString() ?? "";
        }
    }
}
