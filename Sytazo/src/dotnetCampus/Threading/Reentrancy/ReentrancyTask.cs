using System;
using System.Threading.Tasks;

namespace dotnetCampus.Threading.Reentrancy
{
    /// <summary>
    /// 不可重入异步任务处理器。
    /// </summary>
    /// <typeparam name="TParameter">参数类型。</typeparam>
    /// <typeparam name="TReturn">返回值类型。</typeparam>
    abstract class ReentrancyTask<TParameter, TReturn>
    {
        /// <summary>
        /// 构造一个不可重入异步任务。
        /// </summary>
        /// <param name="task">具体的任务。</param>
        protected ReentrancyTask(Func<TParameter, Task<TReturn>> task)
        {
            // Rejecting null here means WorkingTask is never null, so RunCore calls it without a
            // check.
            WorkingTask = task ?? throw new ArgumentNullException(nameof(task));
        }

        /// <summary>
        /// 当前工作中的任务。
        /// 此任务是可重入的。
        /// </summary>
        protected Func<TParameter, Task<TReturn>> WorkingTask { get; }

        /// <summary>
        /// 执行一个可重入的任务。
        /// </summary>
        /// <param name="arg">任务执行时的传入参数。</param>
        /// <returns>异步任务的执行结果。</returns>
        protected Task<TReturn> RunCore(TParameter arg)
        {
            // This calls the delegate directly with no guard. Any non-reentrancy has to be added
            // by the subclass in InvokeAsync.
            return WorkingTask(arg);
        }

        /// <summary>
        /// 当前异步任务。
        /// 此任务是不可重入的。
        /// </summary>
        public abstract Task<TReturn> InvokeAsync(TParameter arg);
    }
}
