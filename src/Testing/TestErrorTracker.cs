/*
 * Stands in for the error tracker in tests. Instead of reporting anything, each IErrorTracker
 * method raises MethodCalled with its parameter names, types and values. CallerMemberName fills
 * CallingMember with the method's own name, such as CaptureError. With no subscribers, every call
 * does nothing.
 */
namespace Solrarel.Testing
{
    using System;

    public class TestErrorTracker : Diagnostics.IErrorTracker
    {
        public event MethodCalledEventHandler MethodCalled;

        public TestErrorTracker()
        {
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion IDisposable

        public void CaptureError(string message)
        {
            this.MethodCalled?.Invoke(this, new MethodCalledEventArgs(
                new[]
                {
                    new MethodArgument<string>("message", message)
                }
            ));
        }

        public void CaptureException(Exception ex)
        {
            this.MethodCalled?.Invoke(this, new MethodCalledEventArgs(
                new[]
                {
                    new MethodArgument<Exception>("ex", ex)
                }
            ));
        }

        public void ConfigureScope(string id, string email)
        {
            // Arguments keep declaration order, so id is at index 0 and email at index 1.
            this.MethodCalled?.Invoke(this, new MethodCalledEventArgs(
                new[]
                {
                    new MethodArgument<string>("id", id),
                    new MethodArgument<string>("email", email)
                }
            ));
        }
    }
}
