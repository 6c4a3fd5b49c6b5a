using System;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// 起動引数情報
    /// </summary>
    public class StartArgument
    {
        /// <summary> GMのIPアドレス</summary>
        public string GmIPAddoress { get; private set; }
        /// <summary> GMのポート</summary>
        public int GmPort { get; private set; }
        /// <summary> このマネージャのサーバID</summary>
        public string SlapID { get; private set; }
        /// <summary> グループID</summary>
        public string GroupID { get; private set; }
        /// <summary> アイドリング (only logged)</summary>
        public string Idling { get; private set; }
        /// <summary> ログレベル</summary>
        public int LogLevel { get; private set; }
        /// <summary> ログファイルのフォルダ</summary>
        public string LogFilePath { get; private set; }
        /// <summary> 待ち受けるローカルアドレス</summary>
        public string LocalAddress { get; private set; }
        /// <summary> ローカルポートの最小値</summary>
        public int LocalPortMin { get; private set; }
        /// <summary> ローカルポートの最大値</summary>
        public int LocalPortMax { get; private set; }
        /// <summary> ログモード (only logged)</summary>
        public string LogMode { get; private set; }
        /// <summary> ログファイルの最大サイズ (bytes)</summary>
        public int LogSize { get; private set; }
        /// <summary> ログファイルの最大数</summary>
        public int LogCount { get; private set; }

        /// <summary>
        /// プロセス引数の取得
        /// </summary>
        /// <returns>false when the count is wrong or a number does not parse</returns>
        public bool GetStartArgument()
        {
            // The first item is the program itself.
            string[] args = Environment.GetCommandLineArgs();
            int gmPort, logLevel, localPortMin, localPortMax, logSize, logCount;
            if (args.Length != 14
                || !int.TryParse(args[2], out gmPort)
                || !int.TryParse(args[6], out logLevel)
                || !int.TryParse(args[9], out localPortMin)
                || !int.TryParse(args[10], out localPortMax)
                || !int.TryParse(args[12], out logSize)
                || !int.TryParse(args[13], out logCount))
            {
                return false;
            }
            GmIPAddoress = args[1];
            GmPort = gmPort;
            SlapID = args[3];
            GroupID = args[4];
            Idling = args[5];
            LogLevel = logLevel;
            LogFilePath = args[7];
            LocalAddress = args[8];
            LocalPortMin = localPortMin;
            LocalPortMax = localPortMax;
            LogMode = args[11];
            LogSize = logSize;
            LogCount = logCount;
            return true;
        }
    }
}
