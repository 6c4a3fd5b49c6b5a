/*
 * Relays chat over RtcApSdkServer: Receive reads one string from each payload and dispatches on
 * the command ID. Chat messages are deserialized, their entries appended to catchupData, and the
 * text re-sent as ReceiveChatString; a catchup request is answered by sending all of catchupData
 * as CatchupAck to the requesting user. catchupData is the only state the two paths share, so each
 * catchup reply carries every message saved so far. The logging properties keep the private logger
 * and the base on one level and function name.
 */
using System;
using System.IO;
using System.Reflection;

using CALTETIX.Rtc.RtcApSdk;
using CALTETIX.Rtc.RtcLoggingNet;
using CALTETIX.Softphone.DataMeeting.Common;

namespace CALTETIX.Softphone.DataMeeting.Chat
{
    /// <summary>
    /// チャット管理プログラム
    /// </summary>
    public class ChatManager : RtcApSdkServer
    {
        /// <summary>
        /// Created in the constructor; the LogLevel and LogFunctionName setters dereference it, so
        /// they must not run before it exists.
        /// </summary>
        private LoggingNet _loggingNet;

        /// <summary>
        /// ログレベル
        /// </summary>
        public override int LogLevel
        {
            // Sets the level on both loggers, so entries from this class and from the base follow
            // one threshold.
            set 
            {
                //ログを出力する頭のレベルをセット
                _loggingNet.SetoutLevel(value);
                base.LogLevel = value;
            }
            get
            {
                return base.LogLevel;
            }
        }
        /// <summary>
        /// 関数名
        /// </summary>
        public override string LogFunctionName
        {
            set
            {
                // As with LogLevel, the function name goes to both loggers.
                _loggingNet.SetfunctionName(value);
                base.LogFunctionName = value;
            }
            get
            {
                return base.LogFunctionName;
            }
        }

        /// <summary> 保存されたチャットデータ</summary>
        private ChatInfoData catchupData = new ChatInfoData();

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="logFileName">ログファイル名</param>
        public ChatManager(string logFileName)
            : base(logFileName)
        {
            // 起動通知イベントハンドラ追加
            base.Boot += new ServerBootEventHandler(ChatManager_Boot);

            // エラー通知イベントハンドラ追加
            base.Error += new ServerErrorEventHandler(ChatManager_Error);

            _loggingNet = new LoggingNet(logFileName);
            _loggingNet.SetfileName("ChatManager.cs");
            _loggingNet.SetfunctionName("ChatManager");
        }

        /// <summary>
        /// 起動通知イベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatManager_Boot(object sender, System.EventArgs e)
        {
            _loggingNet.Information("ChatManager_Boot (Boot notification)");
        }
        /// <summary>
        /// エラー通知イベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatManager_Error(object sender, ServerErrorEventArgs e)
        {
            _loggingNet.Error(string.Format("ChatManager_Error (Error notification) (errorCode = {0})", e.ErrorCode));
        }

        /// <summary>
        ///このマネージャ宛のgm情報受信処理
        /// </summary>
        ///<param name="commandID">コマンドID</param>
        /// <param name="receiveData">受信データ</param>
        protected override void GMReceive(int commandID, byte[] receiveData)
        {
            // Commands addressed to this manager are only logged; the payload is not read.
            _loggingNet.Information(string.Format("GMReceive (commandID = {0})", commandID));
        }
        /// <summary>
        /// 他のマネージャからの受信処理
        /// </summary>
        /// <param name="commandID">コマンドID</param>
        /// <param name="receiveData">受信データ</param>
        protected override void Receive(int commandID, byte[] receiveData)
        {
            _loggingNet.Information(string.Format("Receive (commandID = {0})", commandID));

            _loggingNet.Debug(string.Format("I_Receive (commandID = {0})", commandID));
            try
            {
                //受信データ
                String messageData = string.Empty;
                // The payload must start with a BinaryWriter-style string: a 7-bit encoded byte
                // length, then UTF-8 bytes. Only that string is read and any later bytes are
                // ignored; a null or too-short payload throws into the catch below.
                using (MemoryStream ms = new MemoryStream(receiveData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        messageData = br.ReadString();
                    }
                }

                // IDs without a case, CatchupAck among them, fall to default and are only logged.
                switch ((ChatMessageType)commandID)
                {
                    case ChatMessageType.ReceiveChatString:
                        _loggingNet.Debug(string.Format("Receive ({0})", ChatMessageType.ReceiveChatString.ToString()));
                        ReceiveChatString(messageData);
                        break;

                    case ChatMessageType.CatchupReq:
                        _loggingNet.Debug(string.Format("Receive ({0})", ChatMessageType.CatchupReq.ToString()));
                        Catchup(messageData);
                        break;

                    default:
                        _loggingNet.Debug(string.Format("Receive (default) (commandID = {0})", commandID));
                        break;
                }
            }
            catch (Exception ex)
            {
                string methodName = "";
                // TargetSite may be null, which leaves an empty method name. Exceptions thrown by
                // the chat and catchup handlers end up here too, so none escape Receive.
                MethodBase targetSite = ex.TargetSite;
                if (targetSite != null)
                {
                    methodName = targetSite.Name;
                }
                _loggingNet.Error("Receive " + methodName + ex.ToString());
            }
            _loggingNet.Debug("O_Receive");
        }

        /// <summary>
        /// チャットメッセージ受け取り、処理する関数
        /// </summary>
        /// <param name="messageData">チャットメッセージ</param>
        private void ReceiveChatString(string messageData)
        {
            // Each percent sign is doubled before logging, so "50% off" reaches the logger as
            // "50%% off".
            _loggingNet.Debug(string.Format("I_ReceiveChatString (messageData={0})", messageData.Replace("%", "%%")));

            // 参加会議に属する端末にチャットメッセージを配信する
            
            //データ保存
            _loggingNet.Debug("ReceiveChatString (Save chat data)");

            //チャット情報の保存
            SaveChatData(messageData);

            //送信先
            _loggingNet.Debug("ReceiveChatString (Send chat data)");

            // メッセージを送信
            string[] receiverIDs = { base.ServerID }; //サーバ全員に送るように
            // Saving comes first: if SaveChatData throws, this send is skipped and the message is
            // not relayed. The received text is added as-is to a new ChatMessage, with ServerID as
            // the only receiver, passed in the second receiver argument.
            using (ChatMessage sendMessage = new ChatMessage())
            {
                sendMessage.Add(messageData);
                base.Send(null, receiverIDs, (int)ChatMessageType.ReceiveChatString, sendMessage.SendData);
            }
            _loggingNet.Debug("O_ReceiveChatString");
        }

        /// <summary>
        /// catchup要求を受け取った時の処理
        /// </summary>
        /// <param name="messageData">catchup要求</param>
        private void Catchup(string messageData)
        {
            _loggingNet.Debug(string.Format("I_Catchup (messageData = {0})", messageData));
            _loggingNet.Debug("Catchup (Desirialize)");

            CatchupInfo info = (CatchupInfo)CatchupInfo.Desirialize(messageData, typeof(CatchupInfo));

            // Without a UserID there is no recipient, so the request is logged and dropped with no
            // reply.
            if (string.IsNullOrEmpty(info.UserID))
            {
                _loggingNet.Error("Catchup (No userID)");
                return;
            }

            // メッセージを送信
            string[] receiverIDs = { info.UserID }; //catchup要求されたユーザに送るように
            _loggingNet.Information(string.Format("Catchup (Send catchup data) (UserID = {0})", info.UserID));
            // The reply serializes all of catchupData; here the user ID goes in the first receiver
            // argument and the second is null, the reverse of ReceiveChatString.
            using (ChatMessage sendMessage = new ChatMessage())
            {
                sendMessage.Add(catchupData.Serialize());
                base.Send(receiverIDs, null, (int)ChatMessageType.CatchupAck, sendMessage.SendData);
            }

            _loggingNet.Debug("O_Catchup");
        }

        /// <summary>
        /// 受信したチャットデータを保存する関数
        /// </summary>
        /// <param name="messageString"></param>
        private void SaveChatData(string messageString)
        {
            _loggingNet.Debug("I_SaveChatData");

            _loggingNet.Debug("SaveChatData (Desirialize)");

            // Each entry of the deserialized ChatInfoList is appended to catchupData in list
            // order; this class only adds entries, so the saved data grows with every message. An
            // empty list adds nothing.
            ChatInfoData info = (ChatInfoData)ChatInfoData.Desirialize(messageString, typeof(ChatInfoData));

            _loggingNet.Debug(string.Format("SaveChatData (Data count:{0})", info.ChatInfoList.Count));
            for (int i = 0; i < info.ChatInfoList.Count; i++)
            {
                _loggingNet.Debug(string.Format("SaveChatData (Add catchup data:[{0}])", i));
                catchupData.AddChatInfo((ChatInfo)info.ChatInfoList[i]);
            }

            _loggingNet.Debug("O_SaveChatData");
        }
    }
}
