/*
 * Declares a disposable error tracker that takes a scope ID and email, exceptions, and plain error
 * messages.
 */
using System;

namespace Solrarel.Diagnostics
{
    /// <summary>
    /// Error tracker interface.
    /// </summary>
    public interface IErrorTracker : IDisposable
    {
        void ConfigureScope(string id, string email);
        void CaptureException(Exception ex);
        void CaptureError(string message);
    }
}
