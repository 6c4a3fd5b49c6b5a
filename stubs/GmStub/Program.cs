// Stand-in for the group manager (GM), the server that commands the managers: mono GmStub.exe <port>
// (0 picks a free one). It listens on 127.0.0.1 only, prints what the servers register and send,
// and reads commands from standard input to play the terminals and the GM. Nothing is relayed
// between servers.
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
    /// The GM stand-in
    /// </summary>
    static class Program
    {
        /// <summary> Writers to the registered servers</summary>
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
                    Stream stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                int commandID;
                if (words[0] == "send" && words.Length > 2 && int.TryParse(words[2], out commandID))
                {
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
                    Console.WriteLine("commands: send <userID> <commandID> <text> | gm <commandID> <text> | terminate");
                }
            }
        }

        /// <summary>
        /// Writes one frame to every registered server, the text as ChatMessage.Add writes it
        /// </summary>
        private static void ToServers(FrameKind kind, string[] ids, int commandID, string text)
        {
            MemoryStream stream = new MemoryStream();
            if (text != null)
            {
                new BinaryWriter(stream).Write(text);
            }
            byte[] data = stream.ToArray();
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

        /// <summary>
        /// Reads one server's registration, then prints each frame that it sends
        /// </summary>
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
                    string data = new BinaryReader(new MemoryStream(frame.Data)).ReadString();
                    Console.WriteLine("frame from {0}: receivers={1} servers={2} command={3} data={4}",
                        serverID, Join(frame.IDs), Join(frame.ServerIDs), frame.CommandID, data);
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
    }
}
