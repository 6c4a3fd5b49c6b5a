using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CALTETIX.Softphone.DataMeeting.Chat.Tests
{
    /// <summary>
    /// Runs ChatManager.exe against the GM stand-in, as a user starts them, and types into the GM.
    /// </summary>
    public sealed class ChatManagerTests : IDisposable
    {
        /// <summary>
        /// Two lines from u1, hello then bye, so each stored copy of this data shows up once as a
        /// hello-to-bye run in a catch-up answer.
        /// </summary>
        private const string Chat = "<ChatInfoData><ChatInfoList><ChatInfo><UserID>u1</UserID><Message>hello</Message></ChatInfo>"
            + "<ChatInfo><UserID>u1</UserID><Message>bye</Message></ChatInfo></ChatInfoList></ChatInfoData>";

        /// <summary>
        /// Filled by the output event on another thread and drained by Next on the test thread.
        /// </summary>
        private readonly BlockingCollection<string> _gmLines = new BlockingCollection<string>();
        private readonly string _logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Process _gm;
        private readonly Process _manager;

        /// <summary> Starts the GM, then ChatManager, and waits for the registration</summary>
        public ChatManagerTests()
        {
            _gm = Mono("GmStub.exe 0");
            _gm.OutputDataReceived += (sender, e) => { if (e.Data != null) _gmLines.Add(e.Data); };
            _gm.BeginOutputReadLine();
            string port = Next("listening").Split(':')[1];
            // The 13 words follow StartArgument's order: GM address and port, server s1, group g1,
            // log level 3, log folder, local address, ports 40000 to 40100, log size 0 and log
            // count 3.
            _manager = Mono(string.Format("ChatManager.exe 127.0.0.1 {0} s1 g1 0 3 {1} 127.0.0.1 40000 40100 0 0 3", port, _logFolder));
            // ToServers writes only to registered servers, so frames typed before this would be
            // lost.
            Next("registered s1 group g1");
        }

        [Fact]
        public void StartLogsBoot()
        {
            AssertLogged("ChatManager_Boot (Boot notification)");
        }

        [Fact]
        public void ChatIsBroadcastToTheServer()
        {
            Type("send u1 1 " + Chat);
            // GmStub prints "-" for a null list, so the chat goes back by server ID s1 only.
            Assert.Equal("frame from s1: receivers=- servers=s1 command=1 data=" + Chat, Next("frame from"));
        }

        [Fact]
        public void CatchupSendsEveryStoredLineToTheUser()
        {
            Type("send u1 1 " + Chat);
            Type("send u1 1 " + Chat);
            Type("send u2 2 <CatchupInfo><UserID>u2</UserID></CatchupInfo>");
            // Skips the two broadcast frames of the chats.
            string ack = Next("command=3");
            Assert.StartsWith("frame from s1: receivers=u2 servers=- command=3 data=<ChatInfoData", ack);
            // Two stored copies of the pair give exactly two matches.
            Assert.Equal(2, Regex.Matches(ack, "<Message>hello</Message></ChatInfo><ChatInfo><UserID>u1</UserID><Message>bye").Count);
        }

        [Fact]
        public void TerminateEndsTheProgram()
        {
            Type("terminate");
            Assert.True(_manager.WaitForExit(10000));
            AssertLogged("ChatManagerEnd");
        }

        [Fact]
        public void BadRequestsGetNoReplyAndTheServerGoesOn()
        {
            Type("send u3 2 <CatchupInfo/>");
            Type("send u3 2 not xml");
            Type("send u3 9 " + Chat);
            Type("send u4 2 <CatchupInfo><UserID>u4</UserID></CatchupInfo>");
            // None of the three bad requests may produce a frame, so the first one seen must
            // answer u4.
            Assert.StartsWith("frame from s1: receivers=u4 ", Next("frame from"));
        }

        public void Dispose()
        {
            foreach (Process process in new[] { _manager, _gm })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
        }

        private static Process Mono(string arguments)
        {
            // Redirected streams feed Type and the output queue.
            return Process.Start(new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
        }

        private void Type(string line)
        {
            _gm.StandardInput.WriteLine(line);
        }

        /// <summary> The GM's next line that holds text, skipping the others</summary>
        private string Next(string text)
        {
            string line;
            while (_gmLines.TryTake(out line, 10000))
            {
                if (line.Contains(text))
                {
                    return line;
                }
            }
            throw new TimeoutException(text);
        }

        private void AssertLogged(string text)
        {
            string path = Path.Combine(_logFolder, "ChatManager.log");
            // The manager writes the log in its own process, so it is polled up to 100 times 100
            // ms.
            for (int i = 0; i < 100 && !File.ReadAllText(path).Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(text, File.ReadAllText(path));
        }
    }
}
