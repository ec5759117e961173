/*
 * Writes plain trace lines and indented JSON blocks to one UTF-8 file, which the constructor
 * creates fresh, replacing any existing file at that path. Each write method checks the disposed
 * flag first and throws ObjectDisposedException once the trace is closed. Output goes through a
 * shared StreamWriter under lock(this), so each block from concurrent callers lands in the file
 * whole. Dispose closes the writer and then the stream.
 */
using System;
using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace Solrarel.Diagnostics
{
    public class FileTrace : IDisposable
    {

        public FileTrace(string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // FileMode.Create truncates an existing file, so each FileTrace starts with an empty
            // trace.
            fs = File.Open(path, FileMode.Create);
            sw = new StreamWriter(fs, Encoding.UTF8);
        }

        ~FileTrace()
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
                disposedValue = true;
                // The writer is disposed before the stream so its buffered text is flushed into
                // the stream while the stream is still open.
                sw?.Dispose();
                sw = null;
                fs?.Dispose();
                fs = null;
            }
        }

        private FileStream fs;
        private StreamWriter sw;

        public void WriteLine(string value)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException(nameof(FileTrace));
            }
            lock (this)
            {
                sw.WriteLine(value);
            }
        }

        public void WriteJson(string title, object value)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException(nameof(FileTrace));
            }
            // Serialization happens outside the lock so the lock is held only while lines are
            // written.
            string json = JsonConvert.SerializeObject(value, Formatting.Indented);
            lock (this)
            {
                sw.WriteLine();
                sw.WriteLine($"== {title} {DateTime.UtcNow} UTC ==");
                sw.WriteLine(json);
                sw.WriteLine($"== (END) {title} ==");
            }
        }

        public void WriteApiJson(string title, object input, object output)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException(nameof(FileTrace));
            }
            string inputJson = JsonConvert.SerializeObject(input, Formatting.Indented);
            string outputJson = JsonConvert.SerializeObject(output, Formatting.Indented);
            lock (this)
            {
                sw.WriteLine();
                sw.WriteLine($"== {title} {DateTime.UtcNow} UTC ==");
                // Input and output are marked with "=>" and "<=" so the request and the response
                // can be told apart within one titled block.
                sw.WriteLine($"=> {inputJson}");
                sw.WriteLine();
                sw.WriteLine($"<= {outputJson}");
                sw.WriteLine($"== (END) {title} ==");
            }
        }
    }
}
