using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// Data sent as XML
    /// </summary>
    public class SerializableInfo
    {
        /// <summary>
        /// XML of this object, one line, no declaration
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
        /// Reads XML back. Text that is not such XML throws.
        /// </summary>
        /// <param name="xml">XML</param>
        /// <param name="type">Type to read</param>
        public static object Desirialize(string xml, Type type)
        {
            using (StringReader sr = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(sr);
            }
        }
    }

    /// <summary>
    /// One chat line
    /// </summary>
    public class ChatInfo : SerializableInfo
    {
        /// <summary> Sender's user ID</summary>
        public string UserID { get; set; }
        /// <summary> Text</summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Chat lines
    /// </summary>
    public class ChatInfoData : SerializableInfo
    {
        /// <summary> ChatInfo items</summary>
        [XmlArrayItem(typeof(ChatInfo))]
        public ArrayList ChatInfoList { get; set; } = new ArrayList();

        /// <summary>
        /// Adds a line
        /// </summary>
        public void AddChatInfo(ChatInfo chatInfo)
        {
            ChatInfoList.Add(chatInfo);
        }
    }

    /// <summary>
    /// Catch-up request
    /// </summary>
    public class CatchupInfo : SerializableInfo
    {
        /// <summary> Requesting user ID</summary>
        public string UserID { get; set; }
    }
}
