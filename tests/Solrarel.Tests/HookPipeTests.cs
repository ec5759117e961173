using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using solrarel;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The hook's pipe: PipeServer.HookServer reads one length-prefixed message from each client
    /// that connects, one after another, and prints it.
    /// </summary>
    public class HookPipeTests
    {
        [Fact]
        public void EachClientsMessageIsReadWholeThoughItArrivesInChunks()
        {
            var printed = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(printed);
            try
            {
                PipeServer.HookServer.Listen();
                foreach (string message in new[] { "first message", "second message" })
                {
                    var framed = new MemoryStream();
                    new StringStream(framed).Write(message);
                    byte[] bytes = framed.ToArray();
                    using (var client = new NamedPipeClientStream(".", "SolrarelPipe", PipeDirection.InOut))
                    {
                        client.Connect(5000);
                        client.Write(bytes, 0, 6);
                        client.Flush();
                        Thread.Sleep(200);
                        client.Write(bytes, 6, bytes.Length - 6);
                        client.Flush();
                        for (int i = 0; i < 50 && !printed.ToString().Contains(message); i++) Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                PipeServer.HookServer.Stop();
                Console.SetOut(console);
            }

            Assert.Equal(new[] { "first message", "second message", "" }, printed.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }
    }
}
