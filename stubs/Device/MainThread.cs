// Stand-in for Android's main (UI) thread and its looper: one thread runs queued work in order. It is
// also the thread's SynchronizationContext, so async continuations of the app come back to it.
// "Quiet" means no work has run for a short while and no request of the app is still on its way,
// or one has been on its way for WaitingTime (the user may act meanwhile, e.g. cancel a download);
// the screen is printed, and the next command taken, only then.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace DALVINOR.MAP.StandInDevice
{
    public sealed class MainThread : SynchronizationContext
    {
        static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(300);

        readonly BlockingCollection<(Action work, bool counts)> _queue = new BlockingCollection<(Action, bool)>();
        DateTime _lastWork = DateTime.UtcNow;
        int _requestsOnTheirWay;

        public MainThread()
        {
            Instance = this;
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public static MainThread Instance { get; private set; }

        public Thread Thread { get; }

        /// <summary>Runs after each piece of work (the screen following the page on top).</summary>
        public Action AfterEachWork { get; set; }

        public bool IsCurrent => Thread.CurrentThread == Thread;

        public void Post(Action work) => _queue.Add((work, true));

        /// <summary>Animation frames: run in turn, but they do not keep the device from being quiet.</summary>
        public void PostFrame(Action work) => _queue.Add((work, false));

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public int RequestsOnTheirWay => Volatile.Read(ref _requestsOnTheirWay);

        /// <summary>How long a request on its way, with nothing else to run, keeps the device from being quiet; null: until it is answered.</summary>
        public TimeSpan? WaitingTime { get; set; }

        public bool IsQuiet
        {
            get
            {
                var idle = DateTime.UtcNow - _lastWork;
                return idle >= QuietTime && (RequestsOnTheirWay == 0 || idle >= WaitingTime);
            }
        }

        public void RequestStarted() => Interlocked.Increment(ref _requestsOnTheirWay);

        public void RequestEnded()
        {
            Interlocked.Decrement(ref _requestsOnTheirWay);
            Post(() => { });
        }

        /// <summary>Runs queued work on this thread until the device is quiet.</summary>
        public void RunUntilQuiet()
        {
            while (RunNext(50) || !IsQuiet)
            {
            }
        }

        /// <summary>Runs the main loop for a while: the app's timers, delays and answers run as they come due.</summary>
        public void RunFor(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            for (var left = time; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
                RunNext((int)Math.Min(50, Math.Ceiling(left.TotalMilliseconds)));
        }

        /// <summary>Runs what is queued now, waiting for none.</summary>
        public void RunPending()
        {
            while (RunNext(0))
            {
            }
        }

        bool RunNext(int millisecondsToWait)
        {
            if (!_queue.TryTake(out var item, millisecondsToWait))
                return false;
            if (item.counts)
                _lastWork = DateTime.UtcNow;
            Run(item.work);
            // After animation frames too: a page pushed or popped from one gets its Appearing.
            if (AfterEachWork != null)
                Run(AfterEachWork);
            return true;
        }

        static void Run(Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                // An exception thrown on Android's main thread ends the app; here it is shown and the device goes on.
                Console.WriteLine($"!! {ex.GetType().Name}: {ex.Message}");
                Console.Error.WriteLine(ex);
            }
        }
    }
}
