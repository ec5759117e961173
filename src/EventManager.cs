/*
 * Lets a background thread wait on a set of auto-reset wait handles, some named per process, and
 * forwards whichever one fires to the UI dispatcher as a Handler event. Handles must be registered
 * before the wait begins, because each wait works on a copy of the list taken at its start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Solrarel.UIDependencies;

namespace solrarel
{
    public class SolrarelEventWaitHandle : EventWaitHandle
    {
        public event EventHandler Handler;

        public SolrarelEventWaitHandle()
            : base(false, EventResetMode.AutoReset)
        {}

        public SolrarelEventWaitHandle(string name)
            : base(false, EventResetMode.AutoReset, name)
        {}

        public void Triggered()
        {
            // Handler runs on the UI thread through BeginInvoke, so subscribers may touch UI
            // objects; Triggered itself returns at once.
            UIApp.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Handler?.Invoke(this, EventArgs.Empty);
            }));
        }
    }

    class EventManager
    {
        internal int PID { get; private set; }

        private List<SolrarelEventWaitHandle> _members = new List<SolrarelEventWaitHandle>();

        private CancellationTokenSource _cts;

        internal EventManager(int pid)
        {
            this.PID = pid;
            _cts = CancellationTokenSource.CreateLinkedTokenSource(UIApp.CurrentApp.ApplicationCancellationToken);
        }

        internal string ProcessSpecificEventName(string name)
        {
            // For example, name Foo with PID 1234 gives Local\Foo_1234, a session-local kernel
            // event name.
            return $"Local\\{name}_{this.PID}";
        }

        internal void RegisterEventWaitHandle(SolrarelEventWaitHandle handle)
        {
            lock (_members)
            {
                _members.Add(handle);
            }
        }

        internal SolrarelEventWaitHandle RegisterEventWaitHandleNamed(SolrarelStringConstant c)
        {
            SolrarelEventWaitHandle handle = new SolrarelEventWaitHandle(this.ProcessSpecificEventName(c));
            lock (_members)
            {
                _members.Add(handle);
            }

            return handle;
        }

        internal void MonitorEvents()
        {
            ThreadUtilities.SpawnThread(_WaitForEvent, _cts.Token);
        }

        ~EventManager()
        {
            _cts.Dispose();
            _members?.ForEach(m =>
            {
                m.Dispose();
            });
        }

        internal void Stop()
        {
            _cts.Cancel();
        }

        private void _WaitForEvent(ref bool notUsedHerein)
        {
            SolrarelEventWaitHandle[] cached;
            lock (_members)
            {
                // Copying under the lock lets other threads register handles while this thread
                // waits; handles added after the copy are not part of this wait.
                cached = _members.ToArray();
            }

            int waitResult = 0;
            try
            {
                waitResult = WaitHandle.WaitAny(cached);
            }
            catch (ThreadInterruptedException)
            {
                return;
            }

            // WaitAny returns the index of the signalled handle in the array, so the copy maps it
            // back to its handle.
            cached[waitResult].Triggered();
        }
    }
}
