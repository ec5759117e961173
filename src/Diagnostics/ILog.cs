using System;
using System.Threading.Tasks;

namespace Solrarel.Diagnostics
{
    /// <summary>
    /// None sits between Error and Fatal, so a threshold compare on the numeric value treats None
    /// as higher than Error but lower than Fatal.
    /// </summary>
    public enum LogSeverity : uint
    {
        /// <summary>
        /// Extra information for debugging. Useful for when you need to know the internal
        /// state of the application (say, for debugging a flow chart).
        /// </summary>
        Debug,

        /// <summary>
        /// The Stream or App are behaving in a way that's unexpected, but has no impact
        /// on the user's experience. This gives us a chance to fix it before it becomes an error.
        /// </summary>
        Info,

        /// <summary>
        /// A failure occured, but the user can mitigate or avoid it, or the app can recover automatically.
        /// </summary>
        Error,

        /// <summary>
        /// Suppress any supplied logging.
        /// </summary>
        None,

        /// <summary>
        /// The user's Stream or App experience is blocked until a failure is resolved. (usually
        /// a crash loses the last few seconds of log output).
        /// </summary>
        Fatal,

        /// <summary>
        /// Something unexpected that the app recovered from; errors are written to the native log at
        /// this level once the error tracker has them.
        /// </summary>
        Warning
    }

    /// <summary>
    /// Log interface.
    /// </summary>
    public interface ILog : IDisposable
    {
        /// <summary>
        /// The source file, member and line describe the call site, so one message can be traced to
        /// its origin.
        /// </summary>
        void Message(LogSeverity severity, string message, string sourceFile, string member, int sourceFileLineNumber);

        /// <summary>
        /// Closes the current log, and generates a new one
        /// </summary>
        void RotateAndUpload();

        /// <summary>
        /// Closes and uploads archives if logging if enabled.
        /// </summary>
        Task UploadAsync(bool autoDelete);
    }
}
