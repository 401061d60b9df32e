/*
 * Static logging entry point. Each Fatal, Error, Warn, Info and Debug overload returns at once
 * when IsEnabled is false; otherwise it records its caller's stack frame, wraps level, description
 * and exception in a LogValueContext and queues it on a double-buffer task. Queued batches reach
 * OnWriteLog, which hands each batch to every writer that Configure built. Configure runs once per
 * configuration cycle and must set the writer list before initializing the task; the
 * LoggerDisposer it creates drains the queue and resets all static state so Configure can run
 * again. Most obsolete properties return fixed values and ignore or reject assignments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using dotnetCampus.Threading;

namespace Sytazo.IO
{
    /// <summary>
    /// 自动记录崩溃文件，上传失败文件，保存日志文件
    /// </summary>
    public static class Log
    {
        #region Configure

        /// <summary>
        /// 获取或设置是否启用日志。
        /// 默认为 true 启用。
        /// 停用就设置为 false 。
        /// </summary>
        public static bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Replaced by a fresh, uninitialized instance when the disposer runs, so entries logged
        /// after shutdown go to the new task until the next Configure.
        /// </summary>
        private static DoubleBufferLazyInitializeTask<LogValueContext> DoubleBufferTask { get; set; } =
            new DoubleBufferLazyInitializeTask<LogValueContext>( OnWriteLog );

        /// <summary>
        /// Null until Configure and again after disposal; OnWriteLog enumerates it, so it must be
        /// assigned before the task is initialized.
        /// </summary>
        private static List<ILoggerFileWriter> LoggerFileWriterList { get; set; } = null;

        /// <summary>
        /// 配置日志功能
        /// </summary>
        /// <param name="configuration"></param>
        public static void Configure(LoggerConfiguration configuration)
        {
            // A second call throws until a LoggerDisposer clears _isConfigured.
            if (_isConfigured)
            {
                throw new InvalidOperationException("禁止多次配置日志");
            }

            _isConfigured = true;

            LoggerFileWriterList = configuration.Build();

            // Each configuration gets a new disposer, passed to every callback in
            // LoggerDisposerConfigurationList so setup code can keep the handle that shuts logging
            // down.
            _loggerDisposer = new LoggerDisposer();

            foreach (var loggerDisposerConfiguration in configuration.LoggerDisposerConfigurationList)
            {
                loggerDisposerConfiguration(_loggerDisposer);
            }

            // Stored only for the obsolete LogFolder getter; a null folder is kept as an empty
            // string.
            _logFolder = configuration.LogFolder ?? "";

            // Called last, after the writer list exists, because queued entries are processed
            // through OnWriteLog and that list.
            DoubleBufferTask.OnInitialized();
        }

        /// <summary>
        /// One-shot shutdown handle; the flag below is per instance, so each Configure yields a
        /// disposer that can be used once.
        /// </summary>
        class LoggerDisposer : ILoggerDisposer
        {
            public async Task NotifyAndWaitLoggerDisposedAsync()
            {
                if (_isNotifyDisposed)
                {
                    throw new ObjectDisposedException("不能多次调用 NotifyAndWaitLoggerDisposedAsync 方法");
                }

                _isNotifyDisposed = true;

                // Captures the current task before the property is replaced below, so Finish and
                // the wait act on the task holding the pending entries.
                var doubleBufferTask = Log.DoubleBufferTask;
                doubleBufferTask.Finish();
                // Waiting before the writer list is cleared keeps OnWriteLog from enumerating null
                // while the last batches are still being written.
                await doubleBufferTask.WaitAllTaskFinish();

                // Resetting the task, disposer, flag and writer list returns Log to its
                // unconfigured state, so Configure may be called again.
                Log.DoubleBufferTask = new DoubleBufferLazyInitializeTask<LogValueContext>(Log.OnWriteLog);
                Log._loggerDisposer = null;
                Log._isConfigured = false;
                Log.LoggerFileWriterList = null;
            }

            private bool _isNotifyDisposed;
        }

        #endregion

        #region LogMessage

        public static void Fatal(Exception e)
        {
            // Checked first, so disabled logging pays neither for the stack trace nor for the
            // queue.
            if (!IsEnabled)
            {
                return;
            }
            // Skipping one frame makes frame 0 the method that called Fatal; false skips file and
            // line lookup. Every overload below captures its caller the same way.
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            // All Fatal overloads use Critical, which DefaultLogLevelConverter maps to "Fatal"; a
            // null description marks an entry that carries only an exception.
            var context = new LogValueContext(LogLevel.Critical, null, e, loggerFrame);
            WriteLog(in context);
        }

        public static void Fatal(string fatalDescription, Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Critical, fatalDescription, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Fatal(string fatalDescription)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            // Overloads that take only a description pass a null exception.
            var context = new LogValueContext(LogLevel.Critical, fatalDescription, null, loggerFrame );
            WriteLog(in context);
        }

        public static void Error(Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            // Error overloads use LogLevel.Error with the same null conventions as Fatal.
            var context = new LogValueContext(LogLevel.Error, null, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Error(string errorDescription, Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Error, errorDescription, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Error(string errorDescription)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Error, errorDescription, null, loggerFrame );
            WriteLog(in context);
        }

        public static void Warn(Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            // Warn overloads map to LogLevel.Warning, which the converter renders as "Warn".
            var context = new LogValueContext(LogLevel.Warning, null, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Warn(string warnDescription, Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Warning, warnDescription, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Warn(string warnDescription)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Warning, warnDescription, null, loggerFrame );
            WriteLog(in context);
        }

        public static void Info(Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            // Info overloads use LogLevel.Information.
            var context = new LogValueContext(LogLevel.Information, null, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Info(string infoDescription, Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Information, infoDescription, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Info(string infoDescription)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Information, infoDescription, null, loggerFrame );
            WriteLog(in context);
        }

        public static void Debug(Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            // Debug overloads use LogLevel.Debug.
            var context = new LogValueContext(LogLevel.Debug, null, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Debug(string debugDescription, Exception e)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Debug, debugDescription, e, loggerFrame );
            WriteLog(in context);
        }

        public static void Debug(string debugDescription)
        {
            if (!IsEnabled)
            {
                return;
            }
            var loggerStackTrace = new System.Diagnostics.StackTrace(1, false);
            var loggerFrame = loggerStackTrace.GetFrame(0);
            var context = new LogValueContext(LogLevel.Debug, debugDescription, null, loggerFrame );
            WriteLog(in context);
        }

        /// <summary>
        /// Only enqueues the entry; writing happens later, in batches, on the double-buffer task.
        /// The in modifier passes the context by read-only reference.
        /// </summary>
        private static void WriteLog(in LogValueContext context)
        {
            DoubleBufferTask.AddTask(context);
        }

        /// <summary>
        /// Gives the whole batch to each writer in list order, awaiting one writer before starting
        /// the next.
        /// </summary>
        private static async Task OnWriteLog(List<LogValueContext> logValueContextList)
        {
            foreach (var loggerFileWriter in LoggerFileWriterList)
            {
                try
                {
                    // An exception from one writer is swallowed, so the remaining writers still
                    // get the batch and no exception escapes Log.
                    await loggerFileWriter.LogAsync(logValueContextList).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // 虽然我知道这里肯定也会异常的，但是 Log 类里面不能有任何一个异常
                }
            }
        }

        #endregion

        #region AppConfiguration

        [Obsolete( "此属性毫无作用，请默默删除" )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static string Session
        {
            // Reading always yields an empty string; assigning throws InvalidOperationException.
            get => "";
            set => throw new InvalidOperationException("此属性毫无作用");
        }

        [Obsolete( "此属性毫无作用，请默默删除" )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static string LogFolder
        {
            // Returns the folder from the latest Configure; assignments are discarded.
            get => _logFolder;
            set => _ = value;
        }

        [Obsolete( "此属性毫无作用，请默默删除" )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static string AppVersion
        {
            // Getter returns a fixed empty string; the setter discards the value, as do the
            // setters below.
            get => "";
            set => _ = value;
        }

        [Obsolete("此属性毫无作用，请默默删除")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsDebug
        {
            // Always false, and there is no setter.
            get => false;
        }

        [Obsolete("此属性毫无作用，请默默删除")]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static bool UseEasiLogger
        {
            get => false;
            set => _ = value;
        }

        [Obsolete("此属性毫无作用，请默默删除")]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static string EasiLoggerName
        {
            get => "";
            set => _ = value;
        }

        [Obsolete("此属性毫无作用，请默默删除")]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static string EasiDebugLoggerName
        {
            get => "";
            set => _ = value;
        }

        /// <summary>
        /// Its indexer and enumerator read and write one static dictionary shared by all instances.
        /// </summary>
        [Obsolete("此属性毫无作用，请默默删除")]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static readonly LogContextProperties CustomProperties = new LogContextProperties();

        #endregion

        #region Utils

        /// <summary>
        /// Set by Configure and cleared by the disposer; it blocks a second Configure.
        /// </summary>
        private static bool _isConfigured;

        private static string _logFolder = "";

        /// <summary>
        /// Null before Configure and after disposal.
        /// </summary>
        private static LoggerDisposer? _loggerDisposer = null;

        #endregion
    }
}
