// Stand-in for DoubleBufferLazyInitializeTask of the dotnetCampus.AsyncWorkerCollection source
// package (not served by any registry here), whose other files Sytazo carries in this folder: the
// members Log calls. Not the package's own code.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dotnetCampus.Threading
{
    /// <summary>
    /// 双缓存任务：AddTask 写入当前缓存，一个后台工作者交换两个缓存，按顺序一批一批地交给执行委托。
    /// 在 OnInitialized 之前，加入的任务只等待，不执行。
    /// </summary>
    /// <typeparam name="T">任务的数据类型。</typeparam>
    class DoubleBufferLazyInitializeTask<T>
    {
        /// <summary>
        /// 创建双缓存任务。
        /// </summary>
        /// <param name="doTask">执行一批任务的委托。</param>
        public DoubleBufferLazyInitializeTask(Func<List<T>, Task> doTask)
        {
            DoTask = doTask;
        }

        /// <summary>
        /// 加入一个任务，不阻塞调用者，可以在任意线程调用。Finish 之后加入的任务被丢弃。
        /// </summary>
        public void AddTask(T t)
        {
            lock (_locker)
            {
                if (_isFinished)
                {
                    return;
                }

                _currentList.Add(t);
                StartWorker();
            }
        }

        /// <summary>
        /// 初始化完成，开始执行已经加入和之后加入的任务。
        /// </summary>
        public void OnInitialized()
        {
            lock (_locker)
            {
                _isInitialized = true;
                StartWorker();
            }
        }

        /// <summary>
        /// 不再接受新的任务，已经加入的任务依然执行。
        /// </summary>
        public void Finish()
        {
            lock (_locker)
            {
                _isFinished = true;
                // Without a running worker nothing is left that could be written.
                if (!_isRunning)
                {
                    _finishTaskCompletionSource.TrySetResult(true);
                }
            }
        }

        /// <summary>
        /// Finish 之后，所有已经加入的任务执行完成时结束。
        /// </summary>
        public Task WaitAllTaskFinish()
        {
            return _finishTaskCompletionSource.Task;
        }

        /// <summary>
        /// Called under the lock: starts the one worker when there is work it may do.
        /// </summary>
        private void StartWorker()
        {
            if (!_isInitialized || _isRunning || _currentList.Count == 0)
            {
                return;
            }

            _isRunning = true;
            Task.Run(DoAllTaskAsync);
        }

        private async Task DoAllTaskAsync()
        {
            while (true)
            {
                lock (_locker)
                {
                    if (_currentList.Count == 0)
                    {
                        _isRunning = false;
                        if (_isFinished)
                        {
                            _finishTaskCompletionSource.TrySetResult(true);
                        }

                        return;
                    }

                    // Swap the buffers: writers go on adding to the empty one while this batch is
                    // handed to the delegate.
                    (_currentList, _workingList) = (_workingList, _currentList);
                }

                try
                {
                    await DoTask(_workingList).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A failing batch must not stop the batches after it.
                }

                _workingList.Clear();
            }
        }

        private Func<List<T>, Task> DoTask { get; }

        private readonly object _locker = new object();

        private List<T> _currentList = new List<T>();

        private List<T> _workingList = new List<T>();

        private bool _isInitialized;

        private bool _isRunning;

        private bool _isFinished;

        private readonly TaskCompletionSource<bool> _finishTaskCompletionSource =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
