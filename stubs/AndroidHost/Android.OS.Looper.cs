// Stand-in for the Android API: Android.OS.Looper, the main (UI) thread's message queue.
// The host prepares it on its UI thread and runs the queued work; everything posted to the UI
// thread (Device.BeginInvokeOnMainThread, Device.StartTimer, awaits, broadcasts) lands here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    public sealed class Looper
    {
        private sealed class Message
        {
            public Action Work;
            public long Due;
            public bool Busy;
        }

        private readonly object _lock = new object();
        private readonly List<Message> _queue = new List<Message>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        private Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        public bool IsCurrentThread
        {
            get { return Thread == Thread.CurrentThread; }
        }

        /// <summary>
        /// Host side: makes the calling thread the UI thread and installs a SynchronizationContext
        /// on it that posts to this queue, so awaits started there come back to it.
        /// </summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        /// <summary>
        /// Host side: the time until the earliest queued work is due, or null when the queue is empty.
        /// </summary>
        public TimeSpan? NextDueIn
        {
            get
            {
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        return null;
                    }
                    return TimeSpan.FromMilliseconds(Math.Max(0, _queue[0].Due - _clock.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Host side: runs all work that is due now, including work posted meanwhile from any thread.
        /// Returns how many items ran.
        /// </summary>
        public int RunDue()
        {
            int count = 0;
            Message message;
            while ((message = TakeDue()) != null)
            {
                Run(message);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Host side: runs work until the queue is idle: nothing is due, no ticker animation is running
        /// and nothing has been posted for the quiet time. Timers that come due meanwhile are run but
        /// do not keep the queue busy.
        /// </summary>
        public void RunUntilIdle(TimeSpan quiet)
        {
            long idleSince = _clock.ElapsedMilliseconds;
            while (true)
            {
                Message message = TakeDue();
                if (message != null)
                {
                    Run(message);
                    if (message.Busy)
                    {
                        idleSince = _clock.ElapsedMilliseconds;
                    }
                    continue;
                }

                lock (_lock)
                {
                    long now = _clock.ElapsedMilliseconds;
                    if (_queue.Count > 0 && _queue[0].Due <= now)
                    {
                        continue;
                    }
                    bool busyPending = _queue.Exists(m => m.Busy);
                    long wakeAt = idleSince + (long)quiet.TotalMilliseconds;
                    if (!busyPending && now >= wakeAt)
                    {
                        return;
                    }
                    if (_queue.Count > 0 && (busyPending || _queue[0].Due < wakeAt))
                    {
                        wakeAt = _queue[0].Due;
                    }
                    Monitor.Wait(_lock, (int)Math.Max(1, wakeAt - now));
                }
            }
        }

        internal void Post(Action work)
        {
            Enqueue(work, TimeSpan.Zero, true);
        }

        internal void PostDelayed(Action work, TimeSpan delay)
        {
            Enqueue(work, delay, false);
        }

        /// <summary>
        /// Timed work that keeps the queue busy while it is pending, as a running animation does.
        /// </summary>
        internal void PostBusy(Action work, TimeSpan delay)
        {
            Enqueue(work, delay, true);
        }

        private void Enqueue(Action work, TimeSpan delay, bool busy)
        {
            lock (_lock)
            {
                var message = new Message { Work = work, Due = _clock.ElapsedMilliseconds + (long)delay.TotalMilliseconds, Busy = busy };
                int index = _queue.FindIndex(m => m.Due > message.Due);
                _queue.Insert(index < 0 ? _queue.Count : index, message);
                Monitor.PulseAll(_lock);
            }
        }

        private Message TakeDue()
        {
            lock (_lock)
            {
                if (_queue.Count == 0 || _queue[0].Due > _clock.ElapsedMilliseconds)
                {
                    return null;
                }
                Message message = _queue[0];
                _queue.RemoveAt(0);
                return message;
            }
        }

        /// <summary>
        /// An exception escaping posted work goes to AndroidEnvironment.UnhandledExceptionRaiser, as
        /// Xamarin.Android does; if no handler marks it handled it reaches the host.
        /// </summary>
        private static void Run(Message message)
        {
            try
            {
                message.Work();
            }
            catch (Exception e)
            {
                if (!AndroidEnvironment.RaiseThrowable(e))
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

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
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
