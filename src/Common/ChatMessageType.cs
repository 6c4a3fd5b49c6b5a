namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// チャットのコマンドID
    /// </summary>
    public enum ChatMessageType
    {
        /// <summary> チャットメッセージ (ChatInfoData)</summary>
        ReceiveChatString = 1,
        /// <summary> catchup要求 (CatchupInfo)</summary>
        CatchupReq = 2,
        /// <summary> catchup応答 (ChatInfoData of every stored line)</summary>
        CatchupAck = 3,
    }
}
