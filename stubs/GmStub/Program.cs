// Stand-in for the group manager (GM), the server that commands the managers. It listens on
// 127.0.0.1 only, prints what the servers register and send, and reads commands from standard
// input to play the terminals and the GM. Nothing is relayed between servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using CALTETIX.Rtc.RtcApSdk;

namespace CALTETIX.Rtc.GmStub
{
    /// <summary>
    /// GMの代わり: mono GmStub.exe &lt;port&gt; (0 picks a free port)
    /// </summary>
    static class Program
    {
        private const string Usage = "commands: send <userID> <commandID> <text> | gm <commandID> <text> | terminate";

        /// <summary> 登録したサーバへの書き込み口</summary>
        private static readonly List<BinaryWriter> Servers = new List<BinaryWriter>();

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client.GetStream())) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                int commandID;
                if (words[0] == "send" && words.Length > 2 && int.TryParse(words[2], out commandID))
                {
                    // A terminal's message, the text written as ChatMessage.Add writes it.
                    ToServers(FrameKind.Terminal, new string[] { words[1] }, commandID, string.Join(" ", words.Skip(3)));
                }
                else if (words[0] == "gm" && words.Length > 1 && int.TryParse(words[1], out commandID))
                {
                    ToServers(FrameKind.GM, null, commandID, string.Join(" ", words.Skip(2)));
                }
                else if (line == "terminate")
                {
                    ToServers(FrameKind.Terminate, null, 0, null);
                }
                else
                {
                    Console.WriteLine(Usage);
                }
            }
        }

        private static void ToServers(FrameKind kind, string[] ids, int commandID, string text)
        {
            byte[] data = null;
            if (text != null)
            {
                MemoryStream ms = new MemoryStream();
                new BinaryWriter(ms).Write(text);
                data = ms.ToArray();
            }
            lock (Servers)
            {
                foreach (BinaryWriter writer in Servers)
                {
                    try
                    {
                        Frame.Write(writer, kind, ids, null, commandID, data);
                    }
                    catch (IOException)
                    {
                        // The server has gone; Serve removes it.
                    }
                }
            }
        }

        private static void Serve(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            BinaryWriter writer = new BinaryWriter(stream);
            string serverID = "?";
            try
            {
                Frame register = Frame.Read(reader);
                serverID = register.IDs[0];
                lock (Servers)
                {
                    Servers.Add(writer);
                }
                Console.WriteLine("registered {0} group {1}", serverID, register.IDs[1]);
                while (true)
                {
                    Frame frame = Frame.Read(reader);
                    Console.WriteLine("frame from {0}: receivers={1} servers={2} command={3} data={4}",
                        serverID, Join(frame.IDs), Join(frame.ServerIDs), frame.CommandID, AsString(frame.Data));
                }
            }
            catch (IOException)
            {
                Console.WriteLine("closed {0}", serverID);
            }
            lock (Servers)
            {
                Servers.Remove(writer);
            }
        }

        private static string Join(string[] ids)
        {
            return ids == null ? "-" : string.Join(",", ids);
        }

        private static string AsString(byte[] data)
        {
            try
            {
                return new BinaryReader(new MemoryStream(data)).ReadString();
            }
            catch (IOException)
            {
                return string.Format("({0} bytes)", data.Length);
            }
        }
    }
}
