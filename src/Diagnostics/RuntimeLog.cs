/*
 * Sets up a native file log sink in the app's log directory and forwards messages to it. At
 * startup, a non-empty previous log that is no larger than maxFileSize is moved aside as the
 * upload file, and a larger one is deleted. Error messages also go to the error tracker and are
 * logged natively as warnings. RotateAndUpload has the native library rotate the current log into
 * the upload file and then uploads that file in the background through the injected delegate.
 * Dispose only sets a flag and leaves the native sink registered.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Solrarel.Runtime;

namespace Solrarel.Diagnostics
{
    public class RuntimeLog : ILog, IDisposable
    {
        private bool disposedValue;
        private IErrorTracker errorTracker;
        private int maxFileSize;
        private bool disableUpload;
        public const string kLogFilename = "solrarel.log";
        public const string kUploadFilename = "solrarel_upload.log";
        private string fileName;
        private string uploadFileName;
        /// <summary>
        /// Called as (category, object name, stream); UploadAsync passes "log", a UTC-stamped name
        /// and the open upload file.
        /// </summary>
        private Func<string, string, Stream, Task> fnUploadFile;


        public RuntimeLog(IErrorTracker errorTracker, LogSeverity minSeverity, LogSeverity flushSeverity, int maxFileSize, bool disableUpload, Func<string, string, Stream, Task> fnUploadFile)
        {
            this.errorTracker = errorTracker;
            this.maxFileSize = maxFileSize;
            this.disableUpload = disableUpload;
            this.fnUploadFile = fnUploadFile;
            // Initialize reads maxFileSize and disableUpload, so those fields must be assigned
            // before this call.
            Initialize(minSeverity, flushSeverity);
        }

        ~RuntimeLog()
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
            }
        }

        void Initialize(LogSeverity minSeverity, LogSeverity flushSeverity)
        {
            if (!Directory.Exists(AppPaths.LogDirectory))
            {
                Directory.CreateDirectory(AppPaths.LogDirectory);
            }

            fileName = Path.Combine(AppPaths.LogDirectory, kLogFilename);
            uploadFileName = Path.Combine(AppPaths.LogDirectory, kUploadFilename);
            //make sure upload file doesn't exist
            if (File.Exists(uploadFileName))
            {            
                // File.Move throws if the destination exists, so any leftover upload file is
                // removed before the old log is moved onto that name.
                File.Delete(uploadFileName);
            }
            // When uploads are disabled, the previous log is left where it is, whatever its size.
            if (File.Exists(fileName) && !disableUpload)
            {
                FileInfo fi = new FileInfo(fileName);

                //if too big, we don't upload it, we delete and start over
                if (fi.Length > maxFileSize)
                {
                    File.Delete(fileName);
                }
                else if (fi.Length > 0)
                {
                    //move it to upload file, we will use it as our debug log
                    File.Move(fileName, uploadFileName);
                }
            }
            // The sink is registered only after the old log has been moved or deleted, so its
            // contents are gone from fileName before the sink writes there.
            Interop.BroadcastLib.BroadcastAddFileLogSink(minSeverity, fileName, flushSeverity);
        }
        public void Message(LogSeverity severity, string message, string sourceFile, string member, int sourceFileLineNumber)
        {
            if (severity == LogSeverity.Error)
            {
                // The tracker may be null, in which case errors are only logged locally.
                errorTracker?.CaptureError(message);
            }
            LogSeverity mySeverity = severity;
            if (severity == LogSeverity.Error)
            {
                // The error is still captured by the tracker above; only the level sent to the
                // native log is lowered to Warning.
                mySeverity = LogSeverity.Warning;
            }
            Interop.BroadcastLib.BroadcastLogMessage(mySeverity, message, sourceFile, sourceFileLineNumber);
        }

        public void RotateAndUpload()
        {
            try
            {
                // The previous upload file is removed so the rotation can write to that name.
                if (File.Exists(uploadFileName))
                {
                    File.Delete(uploadFileName);
                }

                Interop.BroadcastLib.BroadcastRotateLogFile(uploadFileName);
                // The upload is not awaited; a faulted task is logged by the continuation instead
                // of being left unobserved.
                UploadAsync(false).ContinueWith(t => Log.Exception(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public async Task UploadAsync(bool autoDelete)
        {
            if (!File.Exists(uploadFileName))
            {
                return;
            }

            // FileShare.ReadWrite lets the file be opened even while other handles still hold it
            // for reading or writing.
            using (FileStream fs = File.Open(uploadFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    await fnUploadFile("log", $"log_{DateTime.UtcNow.ToAWSString()}", fs);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    // autoDelete only chooses the wording of this message; the method deletes
                    // nothing either way.
                    Log.Error(autoDelete ? $"Failed to upload file {uploadFileName}, it will be deleted, information therein will be lost." : $"Failed to upload file {uploadFileName}");
                }
            }
        }


    }
}
