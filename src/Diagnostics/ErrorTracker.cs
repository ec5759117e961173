using System;

namespace Solrarel.Diagnostics
{
    /// <summary>
    /// Static facade over one IErrorTracker; every call fails with InvalidOperationException until
    /// Init has been called, and again after Close.
    /// </summary>
    public static class ErrorTracker
    {
        private static IErrorTracker errorTracker = null;

        /// <returns>Reference to the passed in IErrorTracker instance</returns>
        public static IErrorTracker Init(IErrorTracker errorTracker)
        {
            ErrorTracker.errorTracker = errorTracker;
            return ErrorTracker.errorTracker;
        }

        public static void Close()
        {
            ErrorTracker.errorTracker = null;
        }

        public static void ConfigureScope(string id, string email)
        {
            if (ErrorTracker.errorTracker == null)
            {
                throw new InvalidOperationException("ErrorTracker has not been initialized");
            }
            ErrorTracker.errorTracker.ConfigureScope(id, email);
        }
    }
}
