// Stand-in for the server SDK CALTETIX.Rtc.RtcApSdk, which can't be had here. It talks to the
// GM stand-in (stubs/GmStub) in the frames of Frame.cs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using CALTETIX.Rtc.RtcLoggingNet;

namespace CALTETIX.Rtc.RtcApSdk
{
    /// <summary> 起動通知</summary>
    public delegate void ServerBootEventHandler(object sender, EventArgs e);
    /// <summary> エラー通知</summary>
    public delegate void ServerErrorEventHandler(object sender, ServerErrorEventArgs e);
    /// <summary> 終了通知</summary>
    public delegate void ServerTerminateEventHandler(object sender, EventArgs e);

    /// <summary>
    /// エラー通知の引数
    /// </summary>
    public class ServerErrorEventArgs : EventArgs
    {
        /// <summary> 1: no free local port, 2: the GM refused the connection, 3: the connection broke</summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public ServerErrorEventArgs(int errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// GMに登録し, 端末とGMからのメッセージを受け取るサーバ
    /// </summary>
    public abstract class RtcApSdkServer : IDisposable
    {
        private LoggingNet _loggingNet;
        private int _logLevel = 3;
        private string _logFunctionName = "";
        private NetworkStream _stream;
        private BinaryWriter _writer;
        private volatile bool _disposed;

        /// <summary> 起動通知</summary>
        public event ServerBootEventHandler Boot;
        /// <summary> エラー通知</summary>
        public event ServerErrorEventHandler Error;
        /// <summary> 終了通知</summary>
        public event ServerTerminateEventHandler Terminate;

        /// <summary> ログレベル</summary>
        public virtual int LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; _loggingNet.SetoutLevel(value); }
        }
        /// <summary> 関数名</summary>
        public virtual string LogFunctionName
        {
            get { return _logFunctionName; }
            set { _logFunctionName = value; _loggingNet.SetfunctionName(value); }
        }
        /// <summary> 接続元のローカルアドレス</summary>
        public string LocalAddress { get; set; }
        /// <summary> ローカルポートの最小値</summary>
        public int LocalPortMin { get; set; }
        /// <summary> ローカルポートの最大値</summary>
        public int LocalPortMax { get; set; }
        /// <summary> 登録したサーバID</summary>
        public string ServerID { get; private set; }

        /// <summary>
        /// 初期化. The LogLevel and LogFunctionName setters are not called here.
        /// </summary>
        /// <param name="logFileName">ログファイル名</param>
        protected RtcApSdkServer(string logFileName)
        {
            _loggingNet = new LoggingNet(logFileName);
            _loggingNet.SetfileName("RtcApSdkServer");
        }

        /// <summary>
        /// GMに接続して登録し, 受信を始める. Failures raise Error.
        /// </summary>
        public void Start(string gmAddress, int gmPort, string slapID, string groupID)
        {
            ServerID = slapID;
            IPAddress localAddress = IPAddress.Parse(LocalAddress);
            Socket socket = null;
            for (int port = LocalPortMin; port <= LocalPortMax && socket == null; port++)
            {
                socket = new Socket(localAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Bind(new IPEndPoint(localAddress, port));
                }
                catch (SocketException)
                {
                    socket.Close();
                    socket = null;
                }
            }
            if (socket == null)
            {
                RaiseError(1);
                return;
            }
            try
            {
                socket.Connect(gmAddress, gmPort);
            }
            catch (SocketException)
            {
                socket.Close();
                RaiseError(2);
                return;
            }
            _loggingNet.Information(string.Format("Start ({0} -> {1}:{2})", socket.LocalEndPoint, gmAddress, gmPort));
            _stream = new NetworkStream(socket, true);
            _writer = new BinaryWriter(_stream);
            Frame.Write(_writer, FrameKind.Register, new string[] { slapID, groupID }, null, 0, null);
            if (Boot != null)
            {
                Boot(this, EventArgs.Empty);
            }
            new Thread(ReadFrames) { IsBackground = true }.Start();
        }

        /// <summary>
        /// GM経由で送信. Either list may be null.
        /// </summary>
        /// <param name="receiverIDs">受信するユーザID</param>
        /// <param name="serverIDs">受信するサーバID (everyone on that server)</param>
        /// <param name="commandID">コマンドID</param>
        /// <param name="data">データ</param>
        protected void Send(string[] receiverIDs, string[] serverIDs, int commandID, byte[] data)
        {
            _loggingNet.Debug(string.Format("Send (commandID = {0})", commandID));
            Frame.Write(_writer, FrameKind.Send, receiverIDs, serverIDs, commandID, data);
        }

        /// <summary> GMからの受信</summary>
        protected abstract void GMReceive(int commandID, byte[] receiveData);
        /// <summary> 端末からの受信</summary>
        protected abstract void Receive(int commandID, byte[] receiveData);

        /// <summary>
        /// 切断. It may be called from the Terminate handler on the reading thread.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            if (_stream != null)
            {
                _stream.Close();
            }
        }

        private void ReadFrames()
        {
            try
            {
                BinaryReader reader = new BinaryReader(_stream);
                Frame frame;
                while ((frame = Frame.Read(reader)).Kind != FrameKind.Terminate)
                {
                    _loggingNet.Debug(string.Format("ReadFrames ({0}, commandID = {1})", frame.Kind, frame.CommandID));
                    if (frame.Kind == FrameKind.GM)
                    {
                        GMReceive(frame.CommandID, frame.Data);
                    }
                    else
                    {
                        Receive(frame.CommandID, frame.Data);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                // The GM closed the connection.
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                if (!_disposed)
                {
                    RaiseError(3);
                }
                return;
            }
            if (!_disposed && Terminate != null)
            {
                Terminate(this, EventArgs.Empty);
            }
        }

        private void RaiseError(int errorCode)
        {
            _loggingNet.Error(string.Format("Error (errorCode = {0})", errorCode));
            if (Error != null)
            {
                Error(this, new ServerErrorEventArgs(errorCode));
            }
        }
    }
}
