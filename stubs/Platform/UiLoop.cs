// Stand-in of the phone's platform (stubs/Platform): runs the app headless; see README.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;
namespace FacebookLivePrinter.Platform;

// The "UI thread": the thread that calls Run() pumps a queue; it is also the SynchronizationContext
// so `await` in async void handlers comes back here.
public sealed class UiLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback cb, object? st)> _q = new();
    public Thread Thread { get; private set; } = Thread.CurrentThread;   // the thread that runs the loop
    public bool IsUiThread => Thread.CurrentThread == Thread;
    public Action<Exception>? OnError;

    /// <summary>
    /// The base SynchronizationContext hands Post to the thread pool, but here callbacks wait in
    /// the queue until the thread in Run takes them.
    /// </summary>
    public override void Post(SendOrPostCallback d, object? state) => _q.TryAdd((d, state));
    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsUiThread) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(_ => { try { d(state); } finally { done.Set(); } }, null);
        done.Wait();
    }
    public override SynchronizationContext CreateCopy() => this;

    public void Run(Func<Task> main)
    {
        Thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
        var t = main();
        t.ContinueWith(_ => _q.CompleteAdding(), TaskScheduler.Default);
        foreach (var (cb, st) in _q.GetConsumingEnumerable())
        {
            try { cb(st); }
            catch (Exception ex) { if (OnError is null) throw; OnError(ex); }   // async void exceptions land here
        }
        t.GetAwaiter().GetResult();
    }
}

public sealed class HeadlessDispatcher(UiLoop ui) : IDispatcher
{
    public bool IsDispatchRequired => !ui.IsUiThread;
    public bool Dispatch(Action action) { ui.Post(_ => action(), null); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    { _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default); return true; }
    public IDispatcherTimer CreateTimer() => new Timer(this);

    sealed class Timer(HeadlessDispatcher d) : IDispatcherTimer
    {
        System.Threading.Timer? _t;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _t != null;
        public event EventHandler? Tick;
        public void Start()
        {
            Stop();
            _t = new System.Threading.Timer(_ => d.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }
        public void Stop() { _t?.Dispose(); _t = null; }
    }
}

public sealed class HeadlessDispatcherProvider(IDispatcher d) : IDispatcherProvider
{
    /// <summary>
    /// Every thread gets this one dispatcher, where MAUI's own provider gives null on a thread that
    /// has no dispatcher of its own.
    /// </summary>
    public IDispatcher? GetForCurrentThread() => d;
}
