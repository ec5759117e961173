/*
 * Base for capture devices that hold a native handle: disposing calls the subclass's Shutdown
 * once, and Shutdown releases the handle.
 */
using Solrarel.Diagnostics;
using Solrarel.Interop;
using System;

namespace solrarel
{
    public abstract class Device : MediaSource, IDisposable
    {
        protected IntPtr _Handle { get; set; } = IntPtr.Zero;
        public string Id { get; private set; }

        public Device(string name, string id)
        {
            Name = name;
            Id = id;
        }

        #region IDisposable Support

        /// <summary>
        /// Set after the first Dispose, so Shutdown never runs twice through this path.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Shutdown();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so Dispose is only reachable through an IDisposable reference
        /// or a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion

        public abstract void Shutdown();
    }
}
