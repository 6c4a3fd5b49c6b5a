using System;
using System.IO;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// 送信メッセージ: strings written as BinaryReader.ReadString reads them back
    /// </summary>
    public class ChatMessage : IDisposable
    {
        private MemoryStream _stream = new MemoryStream();
        private BinaryWriter _writer;

        /// <summary>
        /// 初期化
        /// </summary>
        public ChatMessage()
        {
            _writer = new BinaryWriter(_stream);
        }

        /// <summary> これまでに書いたバイト列</summary>
        public byte[] SendData
        {
            get
            {
                _writer.Flush();
                return _stream.ToArray();
            }
        }

        /// <summary>
        /// 文字列を追加 (length-prefixed UTF-8)
        /// </summary>
        /// <param name="value">文字列</param>
        public void Add(string value)
        {
            _writer.Write(value);
        }

        /// <summary>
        /// 解放
        /// </summary>
        public void Dispose()
        {
            _writer.Close();
        }
    }
}
