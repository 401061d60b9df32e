using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sytazo.IO
{
    /// <summary>
    ///     文件写入器的接口。
    /// </summary>
    internal interface IFileWriter
    {
        /// <summary>
        ///     以异步的方式，批量地往文件写入若干行文本信息。
        /// </summary>
        /// <param name="contentList">需要写入的文本信息列表。</param>
        /// <returns>返回一个"Task"实例，以方便异步监测操作结果。</returns>
        Task AppendAllLinesAsync(IEnumerable<string> contentList);
    }
}
