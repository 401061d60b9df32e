using Sytazo.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WakeOnLanClient
{
    /// <summary>
    /// A single background worker runs the queued commands in order and waits on the event while
    /// the queue is empty.
    /// </summary>
    class IoTCommandService
    {
        private Queue<ICommand> _iotCommands = new Queue<ICommand>();

        private bool _bStop = false;
        private AutoResetEvent _event = new AutoResetEvent(false);

        public void Start()
        {
            Task.Run(() =>
            {
                _bStop = false;
                while (!_bStop)
                {
                    if (_iotCommands.Count > 0)
                    {
                        // Commands that are not IoTCommand are dequeued and dropped without
                        // running.
                        var command = _iotCommands.Dequeue() as IoTCommand;
                        command?.Wakeup();
                    }
                    else
                    {
                        _event.WaitOne();
                    }
                }
            });
        }

        public void InvokeCommandExcute()
        {
            _event.Set();
        }

        /// <summary>
        /// Sets the event so a worker that is waiting wakes up, sees the stop flag and exits.
        /// </summary>
        public void Stop()
        {
            _bStop = true;
            InvokeCommandExcute();
        }

        public void AddCommand(ICommand command)
        {
            _iotCommands.Enqueue(command);
            InvokeCommandExcute();
        }
    }
}
