using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// XMLでやり取りする情報の基底クラス
    /// </summary>
    public class SerializableInfo
    {
        /// <summary>
        /// XML文字列に変換 (one line, no declaration)
        /// </summary>
        public string Serialize()
        {
            using (StringWriter sw = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };
                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                {
                    new XmlSerializer(GetType()).Serialize(writer, this);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// XML文字列から復元. Text that is not such XML throws.
        /// </summary>
        /// <param name="xml">XML文字列</param>
        /// <param name="type">復元する型</param>
        public static object Desirialize(string xml, Type type)
        {
            using (StringReader sr = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(sr);
            }
        }
    }

    /// <summary>
    /// チャット1行: 送信者と本文
    /// </summary>
    public class ChatInfo : SerializableInfo
    {
        /// <summary> 送信者のユーザID</summary>
        public string UserID { get; set; }
        /// <summary> 本文</summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// チャット情報のリスト
    /// </summary>
    public class ChatInfoData : SerializableInfo
    {
        /// <summary> ChatInfoのリスト</summary>
        [XmlArrayItem(typeof(ChatInfo))]
        public ArrayList ChatInfoList { get; set; } = new ArrayList();

        /// <summary>
        /// チャット情報を追加
        /// </summary>
        public void AddChatInfo(ChatInfo chatInfo)
        {
            ChatInfoList.Add(chatInfo);
        }
    }

    /// <summary>
    /// catchup要求
    /// </summary>
    public class CatchupInfo : SerializableInfo
    {
        /// <summary> 要求したユーザID</summary>
        public string UserID { get; set; }
    }
}
