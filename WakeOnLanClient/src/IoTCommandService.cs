using Sytazo.IO;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace WakeOnLanClient
{
    /// <summary>
    /// A single background worker runs the queued commands in order and waits on the event while
    /// the queue is empty. A worker started again begins only after the one before it has ended.
    /// </summary>
    class IoTCommandService
    {
        private ConcurrentQueue<ICommand> _iotCommands = new ConcurrentQueue<ICommand>();

        private volatile bool _bStop = false;
        private AutoResetEvent _event = new AutoResetEvent(false);
        private Task _worker = Task.CompletedTask;

        public void Start()
        {
            _bStop = false;
            _worker = _worker.ContinueWith(_ =>
            {
                while (!_bStop)
                {
                    if (_iotCommands.TryDequeue(out var queued))
                    {
                        // Commands that are not IoTCommand are dequeued and dropped without
                        // running.
                        var command = queued as IoTCommand;
                        command?.Wakeup();
                    }
                    else
                    {
                        _event.WaitOne();
                    }
                }
            }, TaskScheduler.Default);
        }

        public void InvokeCommandExecute()
        {
            _event.Set();
        }

        /// <summary>
        /// Sets the event so a worker that is waiting wakes up, sees the stop flag and exits.
        /// </summary>
        public void Stop()
        {
            _bStop = true;
            InvokeCommandExecute();
        }

        public void AddCommand(ICommand command)
        {
            _iotCommands.Enqueue(command);
            InvokeCommandExecute();
        }
    }
}
