// Part of the stand-ins: the wire format between RtcApSdkServer and the GM stand-in.
using System.IO;

namespace CALTETIX.Rtc.RtcApSdk
{
    /// <summary>
    /// フレームの種類
    /// </summary>
    internal enum FrameKind : byte
    {
        /// <summary> server to GM: IDs = { serverID, groupID }</summary>
        Register,
        /// <summary> server to GM: IDs = receiver user IDs, ServerIDs, command ID, data</summary>
        Send,
        /// <summary> GM to server, a terminal's message: IDs = { sender user ID }</summary>
        Terminal,
        /// <summary> GM to server, a message of the GM's own</summary>
        GM,
        /// <summary> GM to server: end</summary>
        Terminate,
    }

    /// <summary>
    /// One frame: the kind, two ID lists (either may be null), a command ID and the data.
    /// </summary>
    internal class Frame
    {
        public FrameKind Kind;
        public string[] IDs;
        public string[] ServerIDs;
        public int CommandID;
        public byte[] Data;

        /// <summary>
        /// フレームを書く
        /// </summary>
        public static void Write(BinaryWriter writer, FrameKind kind, string[] ids, string[] serverIDs, int commandID, byte[] data)
        {
            lock (writer)
            {
                writer.Write((byte)kind);
                WriteIDs(writer, ids);
                WriteIDs(writer, serverIDs);
                writer.Write(commandID);
                writer.Write(data == null ? 0 : data.Length);
                writer.Write(data ?? new byte[0]);
                writer.Flush();
            }
        }

        /// <summary>
        /// フレームを読む. The end of the stream throws EndOfStreamException.
        /// </summary>
        public static Frame Read(BinaryReader reader)
        {
            Frame frame = new Frame();
            frame.Kind = (FrameKind)reader.ReadByte();
            frame.IDs = ReadIDs(reader);
            frame.ServerIDs = ReadIDs(reader);
            frame.CommandID = reader.ReadInt32();
            frame.Data = reader.ReadBytes(reader.ReadInt32());
            return frame;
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
            if (count < 0)
            {
                return null;
            }
            string[] ids = new string[count];
            for (int i = 0; i < count; i++)
            {
                ids[i] = reader.ReadString();
            }
            return ids;
        }
    }
}
