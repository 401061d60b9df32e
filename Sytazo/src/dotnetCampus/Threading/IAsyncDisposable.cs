using System.Threading.Tasks;

namespace dotnetCampus.Threading
{
    /// <summary>
    ///     非托管资源异步的释放器。
    /// </summary>
    internal interface IAsyncDisposable
    {
        /// <summary>
        ///     异步方式的释放非托管资源的行为。
        /// </summary>
        /// <returns>返回一个异步的执行状态。</returns>
        Task DisposeAsync();
    }
}
