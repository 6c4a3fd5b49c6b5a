// Part of the stand-ins: the wire format between RtcApSdkServer and the GM stand-in.
using System.IO;

namespace CALTETIX.Rtc.RtcApSdk
{
    /// <summary>
    /// Register and Send go from a server to the GM, the others from the GM to the servers.
    /// </summary>
    internal enum FrameKind : byte { Register, Send, Terminal, GM, Terminate }

    /// <summary>
    /// One frame: two ID lists (either may be null), a command ID and the data. Register carries
    /// { serverID, groupID }, Send the receivers and server IDs, Terminal { sender's user ID }.
    /// </summary>
    internal class Frame
    {
        public FrameKind Kind;
        public string[] IDs;
        public string[] ServerIDs;
        public int CommandID;
        public byte[] Data;

        /// <summary>
        /// Writes one frame
        /// </summary>
        public static void Write(BinaryWriter writer, FrameKind kind, string[] ids, string[] serverIDs, int commandID, byte[] data)
        {
            data = data ?? new byte[0];
            lock (writer)
            {
                writer.Write((byte)kind);
                WriteIDs(writer, ids);
                WriteIDs(writer, serverIDs);
                writer.Write(commandID);
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
            }
        }

        /// <summary>
        /// Reads one frame. The end of the stream throws EndOfStreamException.
        /// </summary>
        public static Frame Read(BinaryReader reader)
        {
            return new Frame
            {
                Kind = (FrameKind)reader.ReadByte(),
                IDs = ReadIDs(reader),
                ServerIDs = ReadIDs(reader),
                CommandID = reader.ReadInt32(),
                Data = reader.ReadBytes(reader.ReadInt32()),
            };
        }

        private static void WriteIDs(BinaryWriter writer, string[] ids)
        {
            writer.Write(ids == null ? -1 : ids.Length);
            foreach (string id in ids ?? new string[0])
            {
                writer.Write(id);
            }
        }

        private static string[] ReadIDs(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            string[] ids = count < 0 ? null : new string[count];
            for (int i = 0; i < count; i++)
            {
                ids[i] = reader.ReadString();
            }
            return ids;
        }
    }
}
