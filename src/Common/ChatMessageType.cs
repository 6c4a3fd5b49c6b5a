namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// Command IDs of the terminals
    /// </summary>
    public enum ChatMessageType
    {
        /// <summary> Chat lines (ChatInfoData)</summary>
        ReceiveChatString = 1,
        /// <summary> Catch-up request (CatchupInfo)</summary>
        CatchupReq = 2,
        /// <summary> Catch-up answer (ChatInfoData of every stored line)</summary>
        CatchupAck = 3,
    }
}
