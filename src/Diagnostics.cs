/*
 * When the diagnostics flag is on, records each lobby card upload attempt. The static constructor
 * creates the diagnostics folder and a CSV log with a header row. Successes save the JPEG bytes as
 * a numbered file and append a Sent row, and failures append an Error row. Every file name starts
 * with an instance ID taken from the start time, so files from one run share a prefix. I/O errors
 * are caught and logged, and a failure during setup turns diagnostics off for the rest of the run.
 */
using System;
using System.IO;
using System.Text;
using Solrarel.Configuration;

namespace solrarel
{
    public static class Diagnostics
    {
        private static string lobbyCardLog;

        private static int lobbyCardUploadIndex;

        private static string instanceID;


        static Diagnostics()
        {
            // Setup is skipped when diagnostics are off, leaving lobbyCardLog and instanceID null;
            // both logging methods check the same flag before touching them.
            if (AppArgs.Diagnostics)
            {
                try
                {
                    if (!Directory.Exists(AppArgs.DiagnosticsDir))
                    {
                        Directory.CreateDirectory(AppArgs.DiagnosticsDir);
                    }
                    instanceID = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                    lobbyCardUploadIndex = 0;

                    // setup logging for lobby card upload
                    lobbyCardLog = Path.Combine(AppArgs.DiagnosticsDir, instanceID + "-lobbycard-log.csv");
                    // FileMode.Create truncates any existing file of that name, so the log starts
                    // with only the header row.
                    using (FileStream stream = File.Open(lobbyCardLog, FileMode.Create))
                    {
                        using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                        {
                            writer.WriteLine("Timestamp,Status,Reason,Url,Filename,Number of bytes");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Assume issue writing to diagnostic logs disables diagnostics globally
                    // to prevent continual exception.
                    AppArgs.Diagnostics = false;
                    Solrarel.Diagnostics.Log.Error("Unable to initialize Diagnostics: " + ex.Message);
                }
            }
        }

        public static void LogLobbyCardSuccess(string url, byte[] jpegBytes)
        {
            if (!AppArgs.Diagnostics)
            {
                return;
            }

            try
            {
                // The index is bumped before use, so the first saved image is named with the
                // suffix -lobbycard-0001.jpg.
                lobbyCardUploadIndex++;
                string filename = instanceID + "-lobbycard-" + lobbyCardUploadIndex.ToString("0000") + ".jpg";
                string filepath = Path.Combine(AppArgs.DiagnosticsDir, filename);
                using (MemoryStream src = new MemoryStream(jpegBytes))
                {
                    using (FileStream dest = File.Open(filepath, FileMode.Create))
                    {
                        src.CopyTo(dest);
                    }
                }
                using (FileStream stream = File.Open(lobbyCardLog, FileMode.Append))
                {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        // Writes the timestamp, Sent, an empty Reason, the quoted Url and
                        // Filename, then the byte count, matching the six header columns.
                        writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ",Sent,,\"" + url + "\",\"" + filename + "\"," + jpegBytes.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Solrarel.Diagnostics.Log.Error("LogLobbyCardSuccess Failed: " + ex.Message);
            }
        }

        public static void LogLobbyCardFailure(string reason)
        {
            if (!AppArgs.Diagnostics)
            {
                return;
            }

            try
            {
                // Failures also bump the index, so it counts every attempt; for example success,
                // failure, success saves images 0001 and 0003.
                lobbyCardUploadIndex++;
                using (FileStream stream = File.Open(lobbyCardLog, FileMode.Append))
                {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        // Reason is quoted and the last three columns are left empty, so the row
                        // still has six fields.
                        writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ",Error,\"" + reason + "\",,,");
                    }
                }
            }
            catch (Exception ex)
            {
                Solrarel.Diagnostics.Log.Error("LogLobbyCardFailure Failed: " + ex.Message);
            }
        }
    }
}
