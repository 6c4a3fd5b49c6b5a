using System;
using System.IO;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// Message data: strings written as BinaryReader.ReadString reads them back
    /// </summary>
    public class ChatMessage : IDisposable
    {
        private BinaryWriter _writer = new BinaryWriter(new MemoryStream());

        /// <summary> The bytes written so far</summary>
        public byte[] SendData
        {
            get
            {
                _writer.Flush();
                return ((MemoryStream)_writer.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Adds a length-prefixed UTF-8 string
        /// </summary>
        public void Add(string value)
        {
            _writer.Write(value);
        }

        /// <summary>
        /// Closes the writer
        /// </summary>
        public void Dispose()
        {
            _writer.Close();
        }
    }
}
