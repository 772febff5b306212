// Part of the Android host stand-in: the UI thread (Looper) with its message queue and SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private sealed class Entry
        {
            public long Due;
            public long Seq;
            public Action Action;
            public object Owner;
        }

        [ThreadStatic]
        private static Looper current;

        private static Looper mainLooper;

        private readonly object gate = new object();
        private readonly List<Entry> queue = new List<Entry>();
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private long seq;
        private bool quit;
        private int busy;

        private Looper()
        {
        }

        public static Looper MainLooper => mainLooper;

        public static Looper MyLooper() => current;

        public Thread Thread { get; private set; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        /// <summary>Called by the host when an action on the UI thread throws.</summary>
        public event Action<Exception> UnhandledException;

        /// <summary>
        /// Starts the main looper on its own thread and installs its SynchronizationContext there. A
        /// process has one main thread, so a later host takes over the running one, with an empty queue.
        /// </summary>
        public static Looper StartMainLooper()
        {
            if (mainLooper != null && !mainLooper.quit)
            {
                mainLooper.Reset();
                return mainLooper;
            }
            var looper = new Looper();
            var started = new ManualResetEventSlim();
            // The main looper's loop runs here on a new background thread named "main", so the
            // process does not wait for it; on Android it runs on the process's own main thread,
            // which Looper.prepareMainLooper sets up.
            var thread = new Thread(() =>
            {
                current = looper;
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
                started.Set();
                looper.Loop();
            });
            thread.Name = "main";
            thread.IsBackground = true;
            looper.Thread = thread;
            mainLooper = looper;
            thread.Start();
            started.Wait();
            return looper;
        }

        internal void Enqueue(Action action, long delayMillis, object owner)
        {
            lock (gate)
            {
                queue.Add(new Entry { Due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis), Seq = seq++, Action = action, Owner = owner });
                Monitor.PulseAll(gate);
            }
        }

        internal void RemoveAll(object owner)
        {
            lock (gate)
            {
                queue.RemoveAll(e => ReferenceEquals(e.Owner, owner));
            }
        }

        /// <summary>Queues an action on this looper's thread.</summary>
        public void Post(Action action, long delayMillis = 0) => Enqueue(action, delayMillis, null);

        /// <summary>Runs the function on the looper thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrentThread)
            {
                return func();
            }
            var done = new ManualResetEventSlim();
            T result = default;
            Exception error = null;
            Enqueue(() =>
            {
                try
                {
                    result = func();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            }, 0, this);
            done.Wait();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() =>
        {
            action();
            return null;
        });

        /// <summary>Runs the actions that are due now; only on the looper's own thread (a long press lets time pass this way).</summary>
        public void RunPending()
        {
            if (!IsCurrentThread)
            {
                throw new InvalidOperationException("RunPending runs only on the looper thread.");
            }
            while (true)
            {
                Entry next = null;
                lock (gate)
                {
                    var now = clock.ElapsedMilliseconds;
                    foreach (var e in queue)
                    {
                        if (e.Due <= now && (next == null || e.Due < next.Due || (e.Due == next.Due && e.Seq < next.Seq)))
                        {
                            next = e;
                        }
                    }
                    if (next == null)
                    {
                        return;
                    }
                    queue.Remove(next);
                }
                // An exception from an action is caught here and passed to UnhandledException or
                // written to standard error, and running goes on; on Android an uncaught exception
                // on the main thread ends the app's process.
                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    if (UnhandledException != null)
                    {
                        UnhandledException(e);
                    }
                    else
                    {
                        Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                    }
                }
            }
        }

        /// <summary>True when nothing runs and nothing is due within the given milliseconds.</summary>
        public bool IsIdle(long withinMillis = 0)
        {
            lock (gate)
            {
                // Android's MessageQueue.isIdle only checks whether a message is due now; this
                // also counts as not idle while an action runs, and it can look ahead by
                // withinMillis.
                if (busy > 0)
                {
                    return false;
                }
                var limit = clock.ElapsedMilliseconds + withinMillis;
                foreach (var e in queue)
                {
                    if (e.Due <= limit)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Waits until the queue holds nothing due within <paramref name="settleMillis"/> for that long,
        /// or the timeout passes. Returns true when idle.
        /// </summary>
        public bool WaitForIdle(int timeoutMillis = 10000, int settleMillis = 100)
        {
            var deadline = clock.ElapsedMilliseconds + timeoutMillis;
            long quietSince = -1;
            while (clock.ElapsedMilliseconds < deadline)
            {
                if (IsIdle(settleMillis))
                {
                    if (quietSince < 0)
                    {
                        quietSince = clock.ElapsedMilliseconds;
                    }
                    else if (clock.ElapsedMilliseconds - quietSince >= settleMillis)
                    {
                        return true;
                    }
                }
                else if (clock.ElapsedMilliseconds + timeoutMillis - deadline >= 5 * settleMillis && IsIdle())
                {
                    // An animation that runs on (a playing GIF) never settles; between its frames
                    // nothing is due.
                    return true;
                }
                else
                {
                    quietSince = -1;
                }
                System.Threading.Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Drops the queued work and the exception handlers of the host that used this looper.</summary>
        public void Reset()
        {
            lock (gate)
            {
                queue.Clear();
            }
            UnhandledException = null;
        }

        public void Quit()
        {
            lock (gate)
            {
                quit = true;
                Monitor.PulseAll(gate);
            }
        }

        private void Loop()
        {
            while (true)
            {
                Entry next = null;
                lock (gate)
                {
                    while (!quit)
                    {
                        var now = clock.ElapsedMilliseconds;
                        Entry best = null;
                        foreach (var e in queue)
                        {
                            if (best == null || e.Due < best.Due || (e.Due == best.Due && e.Seq < best.Seq))
                            {
                                best = e;
                            }
                        }
                        if (best != null && best.Due <= now)
                        {
                            queue.Remove(best);
                            next = best;
                            busy++;
                            break;
                        }
                        var wait = best == null ? 1000 : (int)Math.Min(1000, best.Due - now);
                        Monitor.Wait(gate, Math.Max(1, wait));
                    }
                    if (quit)
                    {
                        return;
                    }
                }
                // Like RunPending, this catches the action's exception, hands it to
                // UnhandledException or standard error, and keeps looping, where Android would
                // crash the process.
                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    if (UnhandledException != null)
                    {
                        UnhandledException(e);
                    }
                    else
                    {
                        Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                    }
                }
                finally
                {
                    lock (gate)
                    {
                        busy--;
                    }
                }
            }
        }
    }

    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
