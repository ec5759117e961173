using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace solrarel
{
    /// <summary>
    /// Reads one length-prefixed string per client connection and prints it to the console.
    /// </summary>
    public class PipeServer
    {
        private string _name;
        private Thread _server;
        private bool _running = true;

        public static PipeServer HookServer = new PipeServer("SolrarelPipe");

        public PipeServer(string name)
        {
            _name = name;
        }

        public void Listen()
        {
            // In the background, so a wait for a client never keeps the program from exiting.
            _server = new Thread(_Server) { IsBackground = true };
            _server.Start();
        }

        /// <summary>
        /// Only takes effect once the loop comes back around; a pending WaitForConnection keeps
        /// blocking.
        /// </summary>
        public void Stop()
        {
            _running = false;
        }

        private void _Server(object data)
        {
            // -1 allows the maximum number of server instances for this pipe name.
            var pipeServer = new NamedPipeServerStream(_name, PipeDirection.InOut, -1);
            while (_running)
            {
                pipeServer.WaitForConnection();
                // Attempt to read 
                try
                {
                    // Create the stream for reading from the name pointed
                    var pipeStream = new StringStream(pipeServer);

                    // Read State from stream
                    string state = pipeStream.Read();
                    // Serializes console output with any other code locking this instance.
                    lock (this)
                    {
                        Console.WriteLine(state);
                    }
                    // Frees the instance for the next client.
                    pipeServer.Disconnect();
                }
                catch (IOException e)
                {
                    // Catch the IOException (aka a crashing hook process) for PipeStrreams and terminate the entire server thread
                    Console.WriteLine(string.Format("PipeServer failed with exception [{0}]", e));
                    // An IO failure ends the whole server, not only the current client.
                    _running = false;
                    break;
                }
            }
            // Once it dies for whatever reason, clean up anything left behind
            pipeServer.Close();
        }
    }
}
