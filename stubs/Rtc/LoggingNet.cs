// Stand-in for the logger library CALTETIX.Rtc.RtcLoggingNet, which can't be had here.
using System;
using System.IO;

namespace CALTETIX.Rtc.RtcLoggingNet
{
    /// <summary>
    /// Appends log lines to fileName + ".log". Error, Information and Debug are levels 1, 2 and 3.
    /// </summary>
    public class LoggingNet
    {
        /// <summary> Loggers of one process may share a file, so every line is written under this lock.</summary>
        private static readonly object FileLock = new object();

        private string _path;
        private int _outLevel = int.MaxValue;
        private string _fileName = "";
        private string _functionName = "";
        private int _fileSizeMax;
        private int _fileCountMax;

        /// <summary> Logs to fileName + ".log"</summary>
        public LoggingNet(string fileName)
        {
            _path = fileName + ".log";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        }

        /// <summary> Highest level written</summary>
        public void SetoutLevel(int level) { _outLevel = level; }
        /// <summary> File name in each line</summary>
        public void SetfileName(string fileName) { _fileName = fileName; }
        /// <summary> Function name in each line</summary>
        public void SetfunctionName(string functionName) { _functionName = functionName; }
        /// <summary> A file past this many bytes is moved aside; 0 is no limit</summary>
        public void SetfileSizeMax(int size) { _fileSizeMax = size; }
        /// <summary> Files kept, the current one included</summary>
        public void SetfileCountMax(int count) { _fileCountMax = count; }

        /// <summary> Level 1</summary>
        public void Error(string message) { Write(1, "ERROR", message); }
        /// <summary> Level 2</summary>
        public void Information(string message) { Write(2, "INFO", message); }
        /// <summary> Level 3</summary>
        public void Debug(string message) { Write(3, "DEBUG", message); }

        private void Write(int level, string levelName, string message)
        {
            if (level > _outLevel)
            {
                return;
            }
            // Messages are format strings: "%%" stands for "%".
            string line = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2} {3} {4}{5}",
                DateTime.Now, levelName, _fileName, _functionName, message.Replace("%%", "%"), Environment.NewLine);
            lock (FileLock)
            {
                if (_fileSizeMax > 0 && File.Exists(_path) && new FileInfo(_path).Length > _fileSizeMax)
                {
                    // X.log becomes X.log.1, X.log.1 becomes X.log.2, ... and the oldest is dropped.
                    for (int i = _fileCountMax - 1; i > 0; i--)
                    {
                        string from = i > 1 ? _path + "." + (i - 1) : _path;
                        if (File.Exists(from))
                        {
                            File.Delete(_path + "." + i);
                            File.Move(from, _path + "." + i);
                        }
                    }
                    File.Delete(_path);
                }
                File.AppendAllText(_path, line);
            }
        }
    }
}
