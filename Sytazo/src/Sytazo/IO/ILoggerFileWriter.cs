using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sytazo.IO
{
    /// <summary>
    ///     日志文件写入器。
    /// </summary>
    /// <remarks>
    ///     将会内置多种多样的选择方式。需要使用何种的日志文件写入器，需要开发者自行注入类型。
    /// </remarks>
    public interface ILoggerFileWriter
    {
        /// <summary>
        ///     以异步的方式，将指定的日志上下文列表内容写入到此日志写入器设置的写入文件中。
        /// </summary>
        /// <param name="contextList">日志上下文内容列表。</param>
        /// <returns>返回一个异步写入结果的<see cref="Task"/>。</returns>
        Task LogAsync(IEnumerable<LogValueContext> contextList);
    }
}
