using Newtonsoft.Json;
using Sentry;
using Sentry.Protocol;
using System;

namespace Solrarel.Diagnostics
{
    //Implementation of IErrorTracker for Sentry using their "default" DSN
    public class SentryErrorTracker : IErrorTracker, IDisposable
    {
        const string DefaultDSN = "https://00000000000000000000000000000000@sentry.example/0";
        IDisposable sentryContext;

        public SentryErrorTracker(string appReleaseID)
        {
            string appEnvironment = appReleaseID == "1.2.0.0" ? "development" : "testing";

            this.sentryContext = SentrySdk.Init(options =>
            {
                options.Dsn = new Dsn(DefaultDSN);
                options.Release = appReleaseID;
                options.AttachStacktrace = true;
                options.SendDefaultPii = true;
                options.Environment = appEnvironment;
                options.BeforeSend = sentryEvent =>
                {
                    // For Solrarel's Windows App, there is no concept of servers. We don't want to send local "ServerName" (Machine Name) to
                    // Sentry because we have no control over the name, and it could contain sensitive information.
                    sentryEvent.ServerName = null;

                    // Returning the event sends it; returning null from BeforeSend would drop it.
                    return sentryEvent;
                };
            });
        }

        ~SentryErrorTracker()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposedValue = false; // Dispose pattern

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Disposing the handle returned by SentrySdk.Init flushes queued events and shuts
                // the SDK down. The flag makes later calls do nothing.
                sentryContext?.Dispose();
                sentryContext = null;
                disposedValue = true;
            }
        }

        public void ConfigureScope(string id, string email)
        {
            // Scope settings apply to all later events from this process, including those sent by
            // CaptureError and CaptureException.
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new User
                {
                    Id = id,
                    Email = email,
                };
                scope.Level = SentryLevel.Error;
            });
        }

        public void CaptureError(string message)
        {
            SentrySdk.CaptureMessage(message, level: SentryLevel.Info);
        }

        public void CaptureException(Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }
}
