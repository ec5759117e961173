using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace solrarel
{
    /// <summary>
    /// Runs work away from the caller. Defer(Action) and Defer(Func&lt;Task&gt;) run on the thread pool, so a
    /// caller on the UI thread or inside a state transition is not held up; Defer(TimeSpan, Action) runs its
    /// action on the UI dispatcher once the delay is over, because its callers open windows and shut the
    /// application down. Threads started by SpawnThread end at TerminateApplicationThreads.
    /// </summary>
    public static class ThreadUtilities
    {
        /// <summary>
        /// Called over and over on its own thread; setting stop ends the thread after the call.
        /// </summary>
        public delegate void ThreadBody(ref bool stop);

        private static readonly List<Thread> _threads = new List<Thread>();
        private static volatile bool _terminating = false;

        public static void Defer(Action action)
        {
            Task.Run(action);
        }

        public static void Defer(Func<Task> action)
        {
            Task.Run(action);
        }

        public static void Defer(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(t => _InvokeOnUIThread(action));
        }

        private static void _InvokeOnUIThread(Action action)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Starts a background thread that calls threadBody until it sets its stop flag, the token is
        /// cancelled or the application terminates its threads. Cancelling interrupts the thread, so a body
        /// blocked in a wait returns through ThreadInterruptedException.
        /// </summary>
        public static void SpawnThread(ThreadBody threadBody, CancellationToken token)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    bool stop = false;
                    while (!stop && !_terminating && !token.IsCancellationRequested)
                    {
                        threadBody(ref stop);
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Name = threadBody.Method.Name;

            lock (_threads)
            {
                _threads.Add(thread);
            }
            thread.Start();
            token.Register(thread.Interrupt);
        }

        public static void TerminateApplicationThreads()
        {
            _terminating = true;

            Thread[] threads;
            lock (_threads)
            {
                threads = _threads.ToArray();
            }

            foreach (Thread thread in threads)
            {
                thread.Interrupt();
            }
        }
    }
}
