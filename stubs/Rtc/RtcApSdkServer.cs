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
    /// <summary> Boot</summary>
    public delegate void ServerBootEventHandler(object sender, EventArgs e);
    /// <summary> Error</summary>
    public delegate void ServerErrorEventHandler(object sender, ServerErrorEventArgs e);
    /// <summary> Terminate</summary>
    public delegate void ServerTerminateEventHandler(object sender, EventArgs e);

    /// <summary> Error's arguments</summary>
    public class ServerErrorEventArgs : EventArgs
    {
        /// <summary> 1: no free local port, 2: the GM refused the connection, 3: the connection broke</summary>
        public int ErrorCode { get; private set; }

        /// <summary> Sets the code</summary>
        public ServerErrorEventArgs(int errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// A server that registers at the GM and receives the messages of terminals and of the GM
    /// </summary>
    public abstract class RtcApSdkServer : IDisposable
    {
        private LoggingNet _loggingNet;
        private int _logLevel = 3;
        private string _logFunctionName = "";
        private NetworkStream _stream;
        private BinaryWriter _writer;
        private volatile bool _disposed;

        /// <summary> Registered at the GM</summary>
        public event ServerBootEventHandler Boot;
        /// <summary> Start or the connection failed</summary>
        public event ServerErrorEventHandler Error;
        /// <summary> The GM ended this server</summary>
        public event ServerTerminateEventHandler Terminate;

        /// <summary> Log level of the server's logger</summary>
        public virtual int LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; _loggingNet.SetoutLevel(value); }
        }
        /// <summary> Function name of the server's logger</summary>
        public virtual string LogFunctionName
        {
            get { return _logFunctionName; }
            set { _logFunctionName = value; _loggingNet.SetfunctionName(value); }
        }
        /// <summary> Local address to bind</summary>
        public string LocalAddress { get; set; }
        /// <summary> Lowest local port</summary>
        public int LocalPortMin { get; set; }
        /// <summary> Highest local port</summary>
        public int LocalPortMax { get; set; }
        /// <summary> The slapID given to Start</summary>
        public string ServerID { get; private set; }

        /// <summary>
        /// Makes the logger. The LogLevel and LogFunctionName setters are not called here.
        /// </summary>
        protected RtcApSdkServer(string logFileName)
        {
            _loggingNet = new LoggingNet(logFileName);
            _loggingNet.SetfileName("RtcApSdkServer");
        }

        /// <summary>
        /// Binds the first free local port, connects to the GM, registers and starts reading.
        /// Failures raise Error.
        /// </summary>
        public void Start(string gmAddress, int gmPort, string slapID, string groupID)
        {
            ServerID = slapID;
            IPAddress localAddress = IPAddress.Parse(LocalAddress);
            Socket socket = new Socket(localAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                for (int port = LocalPortMin; !socket.IsBound; port++)
                {
                    try
                    {
                        socket.Bind(new IPEndPoint(localAddress, port));
                    }
                    catch (SocketException) when (port < LocalPortMax)
                    {
                    }
                }
            }
            catch (SocketException)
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
                RaiseError(2);
                return;
            }
            _loggingNet.Information(string.Format("Start ({0} -> {1}:{2})", socket.LocalEndPoint, gmAddress, gmPort));
            _stream = new NetworkStream(socket, true);
            _writer = new BinaryWriter(_stream);
            Frame.Write(_writer, FrameKind.Register, new string[] { slapID, groupID }, null, 0, null);
            Boot?.Invoke(this, EventArgs.Empty);
            new Thread(ReadFrames) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends to user IDs and to server IDs (everyone on that server) through the GM.
        /// Either list may be null.
        /// </summary>
        protected void Send(string[] receiverIDs, string[] serverIDs, int commandID, byte[] data)
        {
            Frame.Write(_writer, FrameKind.Send, receiverIDs, serverIDs, commandID, data);
        }

        /// <summary> A message of the GM's own</summary>
        protected abstract void GMReceive(int commandID, byte[] receiveData);
        /// <summary> A terminal's message</summary>
        protected abstract void Receive(int commandID, byte[] receiveData);

        /// <summary>
        /// Disconnects. It may be called from the Terminate handler on the reading thread.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _stream?.Close();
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
            if (!_disposed)
            {
                Terminate?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseError(int errorCode)
        {
            _loggingNet.Error(string.Format("Error (errorCode = {0})", errorCode));
            Error?.Invoke(this, new ServerErrorEventArgs(errorCode));
        }
    }
}
