using System;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// Start arguments, in the order of the command line
    /// </summary>
    public class StartArgument
    {
        /// <summary> GM address</summary>
        public string GmIPAddoress { get; private set; }
        /// <summary> GM port</summary>
        public int GmPort { get; private set; }
        /// <summary> Server ID of this manager</summary>
        public string SlapID { get; private set; }
        /// <summary> Group ID</summary>
        public string GroupID { get; private set; }
        /// <summary> Idling (only logged)</summary>
        public string Idling { get; private set; }
        /// <summary> Log level</summary>
        public int LogLevel { get; private set; }
        /// <summary> Log folder</summary>
        public string LogFilePath { get; private set; }
        /// <summary> Local address</summary>
        public string LocalAddress { get; private set; }
        /// <summary> Lowest local port</summary>
        public int LocalPortMin { get; private set; }
        /// <summary> Highest local port</summary>
        public int LocalPortMax { get; private set; }
        /// <summary> Log mode (only logged)</summary>
        public string LogMode { get; private set; }
        /// <summary> Log file size limit in bytes</summary>
        public int LogSize { get; private set; }
        /// <summary> Log file count limit</summary>
        public int LogCount { get; private set; }

        /// <summary>
        /// Reads the command line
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
