/* SVDRPClientTests.cs
 *
 * Tests SVDRPClient against the stand-in server of stubs/, started once on a free loopback port
 * with the sample data.
 */

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace VDRGUI
{
    public class SVDRPClientTests
    {
        static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>
        /// Port 0 lets the system pick a free port, and LocalEndpoint then gives the port it chose;
        /// this listener stays open for the rest of the run.
        /// </summary>
        static readonly int Port = ((IPEndPoint)SvdrpServer.Start(0, DataDir).LocalEndpoint).Port;

        static SVDRPClient Connected()
        {
            SVDRPClient client = new SVDRPClient("127.0.0.1", Port);
            client.connect();
            return client;
        }

        // What the stand-in sends for the given lines of a data file, numbered from 1.
        static string Lines(string file, params int[] numbers)
        {
            string[] lines = File.ReadAllLines(Path.Combine(DataDir, file));
            return string.Concat(numbers.Select(n => "250-" + n + " " + lines[n - 1] + "\r\n"));
        }

        // A server for one connection that sends text, ends its side and reads until the client closes.
        static int Ending(string text)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream stream = peer.GetStream();
                    byte[] bytes = Encoding.ASCII.GetBytes(text);
                    stream.Write(bytes, 0, bytes.Length);
                    // Ending its own side lets the client see end of stream after the text, while
                    // CopyTo keeps reading until the client closes.
                    peer.Client.Shutdown(SocketShutdown.Send);
                    stream.CopyTo(Stream.Null);
                }
                listener.Stop();
            });
            // Accepting happens on the background task, so a client can connect as soon as the
            // port is returned.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void ConnectReadsGreetingWithEitherForm()
        {
            SVDRPClient first = new SVDRPClient("127.0.0.1", Port);
            Assert.StartsWith("220", first.connect());
            Assert.True(first.connected);

            SVDRPClient second = new SVDRPClient();
            Assert.StartsWith("220", second.connect("127.0.0.1", Port));
            Assert.True(second.connected);
            Assert.True(second.disconnect());
            Assert.False(second.connected);
        }

        [Fact(Timeout = 10000)]
        public async Task ConnectionEndingBeforeReplyGivesNull()
        {
            // Timeout applies only to async tests, so the blocking client calls run inside
            // Task.Run.
            await Task.Run(() =>
            {
                SVDRPClient client = new SVDRPClient("127.0.0.1", Ending("220 x\r\n250-1 a\r\n"));
                Assert.Equal("220 x", client.connect());
                Assert.Null(client.LSTT());     // ends without the line "."
                Assert.Null(client.LSTR());     // ends before any reply
                Assert.NotNull(client.getLastErrorMessage());
                client.disconnect();

                // An empty text ends the connection before any greeting.
                SVDRPClient silent = new SVDRPClient("127.0.0.1", Ending(""));
                Assert.Null(silent.connect());
                Assert.False(silent.connected);
            });
        }

        [Fact]
        public void TimersAllOneAndMissing()
        {
            SVDRPClient client = Connected();
            Assert.Equal(Lines("timers.conf", 1, 2, 3), client.LSTT());
            Assert.Equal(Lines("timers.conf", 2), client.LSTT(2));
            Assert.Equal("501 Timer \"9\" not defined", client.LSTT(9));
            // Asking again after an error reply checks that the connection is still usable.
            Assert.Equal(Lines("timers.conf", 1), client.LSTT(1));
        }

        [Fact]
        public void RecordingsAllOneAndMissing()
        {
            SVDRPClient client = Connected();
            Assert.Equal(Lines("recordings", 1, 2), client.LSTR());
            Assert.Contains("Brücke", client.LSTR(1));
            Assert.Equal("550 Recording \"9\" not found", client.LSTR(9));
            Assert.Equal(Lines("recordings", 2), client.LSTR(2));
        }

        [Fact]
        public void StatDiskGivesFourFields()
        {
            string[] fields = Connected().STAT_DISK();
            Assert.Equal(4, fields.Length);
            Assert.Equal("250", fields[0]);
            Assert.Matches("^[0-9]+MB$", fields[1]);
            Assert.Matches("^[0-9]+MB$", fields[2]);
            Assert.Matches("^[0-9]+%$", fields[3]);
        }
    }
}
