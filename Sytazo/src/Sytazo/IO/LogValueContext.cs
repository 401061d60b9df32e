using System;
using System.Diagnostics;
using System.Threading;

namespace Sytazo.IO
{
    /// <summary>
    ///     日志值上下文。
    /// </summary>
    public readonly struct LogValueContext
    {
        /// <summary>
        ///     创建一个日志值上下文。
        /// </summary>
        /// <param name="logLevel">日志等级。</param>
        /// <param name="logMessage">日志消息。</param>
        /// <param name="exception">试图传递的异常。</param>
        /// <param name="callerFrame">调用日志方法的栈帧。</param>
        [DebuggerStepThrough]
        public LogValueContext(LogLevel logLevel, string logMessage, Exception exception = null, StackFrame callerFrame = null)
        {
            LogLevel = logLevel;
            LogMessage = logMessage;
            Exception = exception;
            CallerFrame = callerFrame;
            // Local time is recorded when the context is made, not when the line is written.
            DateTime = DateTime.Now;
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            // Thread details are taken from the thread that builds the context, and the name can
            // be null for unnamed threads.
            ThreadName = Thread.CurrentThread.Name;
        }

        /// <summary>
        ///     日志等级。
        /// </summary>
        public LogLevel LogLevel { get; }

        /// <summary>
        ///     日志消息。
        /// </summary>
        public string LogMessage { get; }

        /// <summary>
        ///     试图传递的异常。
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        ///     调用日志方法的栈帧。
        /// </summary>
        public StackFrame CallerFrame { get; }

        /// <summary>
        ///     产生日志信息时的日期和时间。
        /// </summary>
        public DateTime DateTime { get; }

        /// <summary>
        ///     产生日志信息时的线程 ID。
        /// </summary>
        public int ThreadId { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            // "HH" is a 24-hour clock, so 01:00 and 13:00 print as 01 and 13.
            // The exception text, when present, follows the message after one space.
            return
                $"[{DateTime:yyyy-MM-dd HH:mm:ss,fff}][{DefaultLogLevelConverter.LogLevelToText(LogLevel)}][{ThreadName}:{ThreadId}] {LogMessage}{(Exception != null ? " " + Exception : string.Empty)}";
        }

        /// <summary>
        ///     产生日志信息时的线程的名称。
        /// </summary>
        public string ThreadName { get; }
    }
}
