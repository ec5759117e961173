/*
 * Routes logging and upload calls to one ILog kept in a static field, shared by every caller in
 * the process. Init sets that field, Close clears it, and each logging or upload call reads it
 * through CheckInst before forwarding. The logging methods let the compiler fill in the caller's
 * member name, file path and line number.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Solrarel.Diagnostics
{
    /// <summary>
    /// Static facade over one ILog; every call fails with InvalidOperationException until Init has
    /// been called, and again after Close.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Null means not initialized, so Init(null) leaves every call still throwing.
        /// </summary>
        private static ILog log = null;

        /// <summary>
        /// Stores the ILog that every call is forwarded to.
        /// </summary>
        /// <returns>Reference to the passed in ILog instance</returns>
        public static ILog Init(ILog log)
        {
            Log.log = log;
            return Log.log;
        }

        /// <summary>
        /// Clears out the reference to the ILog passed in to Init.
        /// </summary>
        public static void Close()
        {
            Log.log = null;
        }

        private static ILog CheckInst()
        {
            if (Log.log == null)
            {
                throw new InvalidOperationException("Log has not been initialized");
            }
            return Log.log;
        }

        /// <summary>
        /// Message takes file before member, the reverse of this signature's order, so keep the
        /// argument order when adding overloads.
        /// </summary>
        public static void Debug(string message, [CallerMemberName] string member = "", [CallerFilePath] string sourceFile = "", [CallerLineNumber] int sourceFileLineNumber = 0)
        {
            CheckInst().Message(LogSeverity.Debug, message, sourceFile, member, sourceFileLineNumber);
        }

        public static void Info(string message, [CallerMemberName] string member = "", [CallerFilePath] string sourceFile = "", [CallerLineNumber] int sourceFileLineNumber = 0)
        {
            CheckInst().Message(LogSeverity.Info, message, sourceFile, member, sourceFileLineNumber);
        }

        public static void Error(string message, [CallerMemberName] string member = "", [CallerFilePath] string sourceFile = "", [CallerLineNumber] int sourceFileLineNumber = 0)
        {
            CheckInst().Message(LogSeverity.Error, message, sourceFile, member, sourceFileLineNumber);
        }

        /// <summary>
        /// The text is exception.ToString(), which includes type, message and stack trace, sent at
        /// Error severity. A null exception throws NullReferenceException, but only after the
        /// instance check passes.
        /// </summary>
        public static void Exception(Exception exception, [CallerMemberName] string member = "", [CallerFilePath] string sourceFile = "", [CallerLineNumber] int sourceFileLineNumber = 0)
        {
            CheckInst().Message(LogSeverity.Error, exception.ToString(), sourceFile, member, sourceFileLineNumber);
        }

        public static void Fatal(Exception exception, [CallerMemberName] string member = "", [CallerFilePath] string sourceFile = "", [CallerLineNumber] int sourceFileLineNumber = 0)
        {
            CheckInst().Message(LogSeverity.Fatal, exception.ToString(), sourceFile, member, sourceFileLineNumber);
        }

        public static void RotateAndUpload()
        {
            CheckInst().RotateAndUpload();
        }

        /// <summary>
        /// Without an instance this throws synchronously instead of returning a faulted Task.
        /// Otherwise the ILog's task is returned unchanged.
        /// </summary>
        public static Task UploadAsync(bool autoDelete)
        {
            return CheckInst().UploadAsync(autoDelete);
        }
    }
}
