using System.Threading.Tasks;
using dotnetCampus.Threading;

namespace Sytazo.IO
{
    /// <summary>
    ///     日志记录释放器。
    /// </summary>
    /// <remarks>
    ///     日志记录写入器是线上程执行，并且一般是逐字地写入到文件中。
    ///     为了某一个时间维度下不会产生多个线程共写入一个文件，因此需要等待写入的日志记录写入完成，此时需要使用此异步的日志记录释放器。
    /// </remarks>
    public interface ILoggerDisposer
    {
        /// <summary>
        ///     通知日志记录释放器要退出或者关闭，等待所有的日志记录写入完成。
        /// </summary>
        /// <returns>返回日志记录释放结束的异步操作结果。</returns>
        Task NotifyAndWaitLoggerDisposedAsync();
    }
}
