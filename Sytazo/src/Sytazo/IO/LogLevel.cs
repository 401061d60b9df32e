namespace Sytazo.IO
{
    /// <summary>
    ///     日志等级。
    /// </summary>
    /// <remarks>
    ///     为什么会弄与<see cref="Microsoft.Extensions.Logging.LogLevel"/>一模一样的类型呢？
    ///         因为<see cref="Microsoft.Extensions.Logging.LogLevel"/>的程序集版本经常不小心更改之后，就会经常报错找不到<see cref="Microsoft.Extensions.Logging.LogLevel"/>程序集，
    ///         <see cref="Microsoft.Extensions.Logging.LogLevel"/>是一个程序集名称，发生了变更就会引起程序集的加载错误。
    /// </remarks>
    public enum LogLevel
    {
        /// <summary>
        /// 追踪。（级别最低，一种样子的运行）
        /// </summary>
        Trace = 0,

        /// <summary>
        /// 调试。
        /// </summary>
        Debug = 1,

        /// <summary>
        /// 提示信息。
        /// </summary>
        Information = 2,

        /// <summary>
        /// 警告。
        /// </summary>
        Warning = 3,

        /// <summary>
        /// 一般性错误。
        /// </summary>
        Error = 4,

        /// <summary>
        /// 致命的、系统的、原因不明确的严重性错误。
        /// </summary>
        Critical = 5,

        /// <summary>
        /// Above Critical; no built-in writer matches this value.
        /// </summary>
        None = 6
    }
}
