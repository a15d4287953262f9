// Stand-in for the phone's main thread: one queue of work run on the thread that pumps it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// The main thread. Posted work runs only while the owner pumps, on the pumping thread, with
    /// this context installed, so awaits in app code come back to it as they would on a phone.
    /// </summary>
    public class Looper : SynchronizationContext
    {
        static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        static int _operations;

        public static Looper Main { get; } = new Looper();
        public static int ThreadId { get; private set; } = -1;
        public static bool IsMainThread => Environment.CurrentManagedThreadId == ThreadId;

        /// <summary>
        /// Async void work (commands, message handlers) that has started and not yet ended.
        /// </summary>
        public static int PendingOperations => Volatile.Read(ref _operations);

        public static void Post(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Makes the calling thread the main thread from now on.
        /// </summary>
        public static void Attach()
        {
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(Main);
        }

        /// <summary>
        /// Runs queued work for up to the given time; true when something ran.
        /// </summary>
        public static bool Pump(TimeSpan wait)
        {
            Attach();
            if (!_queue.TryTake(out var action, wait))
                return false;
            Run(action);
            while (_queue.TryTake(out action))
                Run(action);
            return true;
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // An exception escaping the main thread would end the app on a phone.
                Handset.Log($"crash on the main thread: {e.GetType().Name}: {e.Message}");
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Lets the app settle: runs work until nothing is queued, the work it started has ended
        /// (or waits for the user), and nothing new has come for a short while.
        /// </summary>
        public static void Settle(TimeSpan? longest = null, int? waitingBefore = null)
        {
            var limit = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            var max = longest ?? TimeSpan.FromSeconds(30);
            // Work started before the user's last action that is still running waits on the user
            // (a page shown until the user acts); only work started since counts as busy.
            var waiting = waitingBefore ?? PendingOperations;
            while (limit.Elapsed < max)
            {
                if (Pump(TimeSpan.FromMilliseconds(10)))
                {
                    quiet.Restart();
                    continue;
                }
                waiting = Math.Min(waiting, PendingOperations);
                bool busy = PendingOperations > waiting && Handset.WaitingFor == null;
                bool working = ThreadPool.PendingWorkItemCount > 0 || Handset.RequestsInFlight > 0;
                if (working)
                    quiet.Restart();
                // Started work with nothing to run waits on a timer (a short delay, an animation)
                // or on the user, so a little longer than the app's own delays is enough.
                var needed = busy ? TimeSpan.FromSeconds(2) : TimeSpan.FromMilliseconds(120);
                if (quiet.Elapsed >= needed)
                    return;
            }
        }
    }
}
