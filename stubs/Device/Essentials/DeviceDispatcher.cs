// Stand-in for the phone's main thread: work sent to it runs at once on the caller's thread.
using Microsoft.Maui.Dispatching;

namespace Stubs.Device;

public class DeviceDispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // Unlike MAUI, the action runs on a thread-pool thread after the delay, not on the
        // dispatcher's thread.
        _ = Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer();

    public IDispatcher GetForCurrentThread() => this;

    private class Timer : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
