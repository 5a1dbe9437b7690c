// Stands in for the Android device/platform: Android.OS.Looper, Handler and SystemClock. The main looper is the device's
// UI thread: one dedicated thread that runs posted work in order, with a SynchronizationContext so awaits come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper("main"));

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;
        int _pending;

        Looper(string name)
        {
            _thread = new Thread(Loop) { Name = name, IsBackground = true };
            _thread.Start();
        }

        public static Looper MainLooper => s_main.Value;

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
        }

        internal void PostDelayed(Action action, long delayMillis)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                Post(action);
            });
            timer.Change(Math.Max(0, delayMillis), Timeout.Infinite);
        }

        // Runs the action on this looper and waits for it; an exception it throws goes back to the caller.
        internal void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        // Waits until the queue is empty and nothing is running.
        internal void WaitForIdle()
        {
            while (Volatile.Read(ref _pending) > 0 && !IsCurrentThread)
            {
                Thread.Sleep(5);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // On a phone an exception escaping the main thread stops the app; here it is reported and the loop goes on.
                    Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main");
                    Console.Error.WriteLine("E/AndroidRuntime: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                _looper.Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }

    public static class SystemClock
    {
        // Milliseconds since the machine booted, counting sleep.
        public static long ElapsedRealtime()
        {
            return System.Environment.TickCount64;
        }
    }
}
