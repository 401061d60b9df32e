namespace Sytazo.IO
{
    /// <summary>
    ///     日志值转换器。
    /// </summary>
    /// <remarks>
    ///     日志值转换器是将一个日志上下文容器转换为字符串的一种方式。
    ///     对于一个文件中的字符串，需要日志记录器自动将一个日志上下文实例转换为文本，此时需要的转换。
    /// </remarks>
    public interface ILogValuesFormatter
    {
        /// <summary>
        ///     将日志上下文转换为字符串。
        /// </summary>
        /// <param name="context">日志记录的值容器。</param>
        /// <returns>返回最终表现的文件内容。</returns>
        string Format(in LogValueContext context);
    }
}
