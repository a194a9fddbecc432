// Stand-in for Android.OS (build version, bundles, the main thread's looper): only the members LorraZo and its platform call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 33 in this stub, whereas on Android SdkInt reports the running device's
            /// API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle
    {
    }

    /// <summary>
    /// A thread's message loop. The device runs the main one: PrepareMainLooper then Loop on its main thread.
    /// Messages run in order; delayed ones when due; idle handlers each time the queue runs dry.
    /// </summary>
    public sealed class Looper
    {
        [ThreadStatic]
        static Looper myLooper;

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(long due, long seq, Action action)> delayed = new List<(long, long, Action)>();
        readonly List<Func<bool>> idleHandlers = new List<Func<bool>>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        long seq;
        bool busy;
        bool quit;

        Looper()
        {
        }

        public static Looper MainLooper { get; private set; }

        public static Looper MyLooper() => myLooper;

        public bool IsCurrentThread => myLooper == this;

        /// <summary>
        /// Uncaught exceptions of messages go here (the phone would crash the app); by default they are written to stderr.
        /// </summary>
        public static Action<Exception> UncaughtException { get; set; } = e => Console.Error.WriteLine("[crash] " + e);

        public static void PrepareMainLooper()
        {
            // A second call replaces the main looper here, while Android throws
            // IllegalStateException once it has been prepared.
            myLooper = MainLooper = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(new Handler(MainLooper)));
        }

        public static void Loop()
        {
            // Without a prepared looper this stub throws NullReferenceException, while Android
            // throws a RuntimeException naming Looper.prepare.
            myLooper.Run();
        }

        public void Quit()
        {
            lock (gate)
            {
                quit = true;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// An idle handler returning false is removed after it runs.
        /// </summary>
        public void AddIdleHandler(Func<bool> handler)
        {
            lock (gate)
                idleHandlers.Add(handler);
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (gate)
            {
                if (delayMillis <= 0)
                    queue.Enqueue(action);
                else
                {
                    delayed.Add((clock.ElapsedMilliseconds + delayMillis, seq++, action));
                    delayed.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
                }
                Monitor.PulseAll(gate);
            }
        }

        void Run()
        {
            while (true)
            {
                Action next = null;
                List<Func<bool>> idle = null;
                lock (gate)
                {
                    while (next == null && idle == null)
                    {
                        if (quit)
                            return;
                        long now = clock.ElapsedMilliseconds;
                        while (delayed.Count > 0 && delayed[0].due <= now)
                        {
                            queue.Enqueue(delayed[0].action);
                            delayed.RemoveAt(0);
                        }
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            busy = true;
                        }
                        else if (busy)
                        {
                            idle = new List<Func<bool>>(idleHandlers);
                            busy = false;
                        }
                        else
                            Monitor.Wait(gate, delayed.Count > 0 ? (int)Math.Max(1, delayed[0].due - now) : Timeout.Infinite);
                    }
                }
                if (next != null)
                    Dispatch(next);
                else
                    foreach (var handler in idle)
                        Dispatch(() =>
                        {
                            if (!handler())
                                lock (gate)
                                    idleHandlers.Remove(handler);
                        });
            }
        }

        static void Dispatch(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                UncaughtException(e);
            }
        }
    }

    public class Handler
    {
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            // Always true in this stub, even after Quit, while Android's Post returns false when
            // the looper is exiting.
            Looper.Enqueue(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(action, delayMillis);
            return true;
        }
    }

    // Async continuations on the main thread come back to it through its looper.
    class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Handler handler;

        public LooperSynchronizationContext(Handler handler)
        {
            this.handler = handler;
        }

        public override void Post(SendOrPostCallback d, object state) => handler.Post(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
