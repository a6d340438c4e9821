// The stand-in device's main thread: one thread that runs posted work in order and delayed work when
// it is due. It is the SynchronizationContext of that thread, so awaits in the app's handlers return
// to it, as they return to Android's main looper.
using System.Diagnostics;

namespace Device
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new();
        readonly List<Item> queue = new();
        readonly Thread thread;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        long sequence;
        bool running;

        sealed record Item(long Due, long Sequence, Action Action, object Token);

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>Milliseconds since the device started, like SystemClock.uptimeMillis.</summary>
        public static long UptimeMillis => clock.ElapsedMilliseconds;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Post(Action action, long delayMillis = 0, object token = null)
        {
            lock (gate)
            {
                var item = new Item(UptimeMillis + Math.Max(0, delayMillis), ++sequence, action, token);
                int i = queue.FindIndex(q => q.Due > item.Due);
                queue.Insert(i < 0 ? queue.Count : i, item);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Drops queued work posted with the token, or the action itself when token is null.</summary>
        public void Remove(Action action, object token = null)
        {
            lock (gate)
                queue.RemoveAll(q => (action == null || q.Action == action) && (token == null || Equals(q.Token, token)));
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown here.</summary>
        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Waits until nothing runs and nothing is due within the next <paramref name="quietMillis"/>.</summary>
        public bool WaitIdle(int timeoutMillis = 10000, int quietMillis = 50)
        {
            var end = UptimeMillis + timeoutMillis;
            lock (gate)
            {
                while (running || (queue.Count > 0 && queue[0].Due <= UptimeMillis + quietMillis))
                {
                    var left = end - UptimeMillis;
                    if (left <= 0)
                        return false;
                    Monitor.Wait(gate, (int)Math.Min(left, 20));
                }
            }
            return true;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Item item;
                lock (gate)
                {
                    running = false;
                    Monitor.PulseAll(gate);
                    while (queue.Count == 0 || queue[0].Due > UptimeMillis)
                        Monitor.Wait(gate, queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, queue[0].Due - UptimeMillis));
                    item = queue[0];
                    queue.RemoveAt(0);
                    running = true;
                }
                try
                {
                    item.Action();
                }
                catch (Exception e)
                {
                    Device.ReportCrash(e);
                }
            }
        }
    }
}
