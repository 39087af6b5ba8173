using System;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace ObjectMetadata.Background
{
    /// <summary>
    /// Runs one piece of work off the caller's thread, one run at a time: ScheduleInit runs it with
    /// true, ScheduleReload with false. A reload asked for while one is already waiting is not
    /// queued twice. After Close nothing more runs.
    /// </summary>
    public class BackgroundTaskRunner
    {
        private readonly Action<bool> _work;
        private readonly string _name;
        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;
        private bool _reloadWaiting;
        private bool _closed;

        public BackgroundTaskRunner(Action<bool> work, string name)
        {
            _work = work;
            _name = name;
        }

        public void ScheduleInit()
        {
            Schedule(true);
        }

        public void ScheduleReload()
        {
            Schedule(false);
        }

        public void Close()
        {
            lock (_lock)
                _closed = true;
        }

        private void Schedule(bool init)
        {
            lock (_lock)
            {
                if (_closed || (!init && _reloadWaiting))
                    return;
                if (!init)
                    _reloadWaiting = true;
                _last = _last.ContinueWith(_ => Run(init), TaskScheduler.Default);
            }
        }

        private void Run(bool init)
        {
            lock (_lock)
            {
                if (!init)
                    _reloadWaiting = false;
                if (_closed)
                    return;
            }

            try
            {
                _work(init);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(_name, true, init ? "Init" : "Reload", ex.Message);
            }
        }
    }
}
