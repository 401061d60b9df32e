/*
 * Adapts a caller-supplied function into an ILogValuesFormatter: Format passes the context to the
 * function and returns whatever it returns.
 */
using System;

namespace Sytazo.IO
{
    /// <summary>
    /// 用委托实现的日志值格式化器。
    /// </summary>
    public class DelegateLogValuesFormatter : ILogValuesFormatter
    {
        /// <summary>
        /// 构造用委托实现的日志值格式化器。
        /// </summary>
        /// <param name="formatter">带有实现逻辑的委托。</param>
        public DelegateLogValuesFormatter(Func<LogValueContext, string> formatter)
        {
            // Stored without a null check; a null delegate fails only when Format is invoked.
            Formatter = formatter;
        }

        /// <inheritdoc />
        public string Format(in LogValueContext context)
        {
            return Formatter(context);
        }

        private Func<LogValueContext, string> Formatter { get; }
    }
}
