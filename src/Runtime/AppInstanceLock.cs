using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Solrarel.Runtime
{
    public class AppInstanceLock : IDisposable
    {
        private const string Name = "solrarel_application_exe";

        public event EventHandler AppStarted;

        private bool disposedValue = false;

        private EventWaitHandle waitHandle;

        private AppInstanceLock(EventWaitHandle waitHandle)
        {
            this.waitHandle = waitHandle;
            Task.Factory.StartNew(
                () => EventThread(),
                TaskCreationOptions.LongRunning
            );
        }

        [ExcludeFromCodeCoverage]
        ~AppInstanceLock()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
                // Closing the handle does not end a pending wait; setting it does, and the
                // listener then sees disposedValue and stops.
                this.waitHandle.Set();
                this.waitHandle.Close();
                this.waitHandle = null;
            }
        }

        private void EventThread()
        {
            // Dispose sets the handle and then closes it: a pending wait returns and the loop ends
            // on disposedValue; a wait begun after the close throws ObjectDisposedException.
            var waitHandle = this.waitHandle;
            try
            {
                while (waitHandle.WaitOne() && !disposedValue)
                {
                    // Handlers run on the background thread, not the UI thread.
                    AppStarted?.Invoke(this, new EventArgs());
                }
            }
            catch (ObjectDisposedException) { }
        }

        public static bool TryAcquire(out AppInstanceLock appLock)
        {
            // The named event is shared between processes, so createdNew is true only for the
            // first launch, which keeps the event and becomes the lock holder.
            EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, Name, out bool createdNew);
            
            if (!createdNew)
            {
                // Wakes the running copy's listener; auto-reset lets each Set release one wait.
                eventWaitHandle.Set();
                eventWaitHandle.Close();

                appLock = null;
                return false;
            }
            else
            {
                appLock = new AppInstanceLock(eventWaitHandle);
                return true;
            }
        }
    }
}
