/* SvdrpServer.cs
 *
 * Stand-in for the SVDRP port of a VDR, which drives TV hardware and is not rebuilt here.
 * It answers only what SVDRPClient sends (LSTT, LSTR, STAT disk), computed from the files
 * timers.conf and recordings in a data folder, one line each.
 * Start: dotnet run --project stubs/SvdrpServer -- PORT DATADIR
 */

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace VDRGUI
{
    public class SvdrpServer
    {
        public static void Main(string[] args)
        {
            Start(Convert.ToInt32(args[0]), args[1]);
            Task.Delay(-1).Wait();
        }

        // Listens on 127.0.0.1:port (0 takes a free port); each connection is served on its own thread.
        public static TcpListener Start(int port, string dataDir)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Factory.StartNew(() => Serve(client, dataDir), TaskCreationOptions.LongRunning);
                }
            });
            return listener;
        }

        static void Serve(TcpClient client, string dataDir)
        {
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            writer.NewLine = "\r\n";
            writer.AutoFlush = true;
            writer.WriteLine("220 " + Dns.GetHostName() + " SVDRP stand-in; " + DateTime.UtcNow.ToString("R") + "; UTF-8");
            string command;
            while ((command = reader.ReadLine()) != null)
                writer.Write(Answer(command.Trim(), dataDir));
        }

        static string Answer(string command, string dataDir)
        {
            string[] parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts.Length > 0 ? parts[0].ToUpperInvariant() : "";
            string argument = parts.Length > 1 ? parts[1].Trim() : null;
            if (verb == "LSTT")
                return List(Path.Combine(dataDir, "timers.conf"), argument, "550 No timers defined", "501 Timer \"{0}\" not defined");
            if (verb == "LSTR")
                return List(Path.Combine(dataDir, "recordings"), argument, "550 No recordings available", "550 Recording \"{0}\" not found");
            if (verb == "STAT" && argument != null && argument.ToUpperInvariant() == "DISK")
            {
                DriveInfo drive = new DriveInfo(Path.GetFullPath(dataDir));
                long total = drive.TotalSize / 1048576, free = drive.AvailableFreeSpace / 1048576;
                return "250 " + total + "MB " + free + "MB " + (total - free) * 100 / total + "%\r\n";
            }
            return "500 Command unrecognized: \"" + command + "\"\r\n";
        }

        // Every non-empty line of the file, numbered from 1, or only the one with the given number.
        static string List(string file, string number, string none, string missing)
        {
            string[] lines = File.ReadAllLines(file).Where(l => l.Trim() != "").ToArray();
            if (lines.Length == 0)
                return none + "\r\n";
            StringBuilder reply = new StringBuilder();
            for (int i = 1; i <= lines.Length; i++)
                if (number == null || number == i.ToString())
                    reply.Append("250-" + i + " " + lines[i - 1] + "\r\n");
            if (reply.Length == 0)
                return string.Format(missing, number) + "\r\n";
            return reply + ".\r\n";
        }
    }
}
