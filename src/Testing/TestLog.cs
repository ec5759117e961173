/*
 * Records ILog calls for tests by raising MethodCalled with each call's arguments rather than
 * writing or uploading anything. Subscribers read CallingMember to tell Message, RotateAndUpload
 * and UploadAsync apart, and they read the argument list in declaration order. Without
 * subscribers, each method has no effect.
 */
namespace Solrarel.Testing
{
    using System;
    using System.Threading.Tasks;
    using Diagnostics;

    public class TestLog : ILog
    {
        public event MethodCalledEventHandler MethodCalled;

        public TestLog()
        {
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion IDisposable


        #region ILog

        public void Message(LogSeverity severity, string message, string sourceFile, string member, int sourceFileLineNumber)
        {
            this.MethodCalled?.Invoke(this, new MethodCalledEventArgs(
                new MethodArgument[]
                {
                    new MethodArgument<LogSeverity>("severity", severity),
                    new MethodArgument<string>("message", message),
                    new MethodArgument<string>("sourceFile", sourceFile),
                    new MethodArgument<string>("member", member),
                    new MethodArgument<int>("sourceFileLineNumber", sourceFileLineNumber),
                }
            ));
        }

        public void RotateAndUpload()
        {
            // Passing null makes Arguments null, not an empty list, so subscribers must check it
            // before indexing.
            this.MethodCalled?.Invoke(this, new MethodCalledEventArgs(null));
        }

        public async Task UploadAsync(bool autoDelete)
        {
            this.MethodCalled?.Invoke(this, new MethodCalledEventArgs(
                new[]
                {
                    new MethodArgument<bool>("autoDelete", autoDelete)
                }
            ));

            // Task.Delay(0) is already complete, so the method finishes synchronously right after
            // raising the event.
            await Task.Delay(0);
        }
        #endregion ILog
    }
}
