/*
 * Hosts the chat manager inside a form that keeps the message loop alive: the constructor sets up
 * a logger, builds a ChatManager from the start arguments, logs each argument and starts the
 * manager. When the manager raises Terminate, the form disposes it and closes itself, which ends
 * the application's message loop.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using CALTETIX.Rtc.RtcApSdk;
using CALTETIX.Rtc.RtcLoggingNet;
using CALTETIX.Softphone.DataMeeting.Common;

namespace CALTETIX.Softphone.DataMeeting.Chat
{
    /// <summary>
    /// チャットマネージャ
    /// </summary>
    public class ChatManagerForm : InvisibleForm
    {
        /// <summary> 必須のデザイナー変数です。</summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only when called through Dispose() and the container exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private ChatManager chatManager;
        private LoggingNet _loggingNet;

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ChatManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.Name = "ChatManagerForm";
            this.Text = "ChatManagerForm";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// ChatManagerForm初期化
        /// </summary>
        /// <param name="startArgument">起動引数情報</param>
        public ChatManagerForm(StartArgument startArgument)
        {
            // 起動引数のログファイルパスを使用
            string logFileName = Path.Combine(startArgument.LogFilePath, "ChatManager");
            // The log base name is the configured directory plus "ChatManager", so a LogFilePath
            // of logs gives logs\ChatManager. The same name is handed to ChatManager, so both
            // loggers share it; file count and size limits are set only on this form's logger.
            _loggingNet = new LoggingNet(logFileName);
            _loggingNet.SetfileCountMax(startArgument.LogCount);
            _loggingNet.SetfileSizeMax(startArgument.LogSize);

            InitializeComponent();

            chatManager = new ChatManager(logFileName);
            // Log level, local address and port range are applied before Start, which comes last
            // in the constructor. The Terminate handler is also attached before Start, so a
            // termination raised once the manager runs is handled.
            chatManager.LogLevel = startArgument.LogLevel;
            chatManager.LocalAddress = startArgument.LocalAddress;

            chatManager.LocalPortMin = startArgument.LocalPortMin;
            chatManager.LocalPortMax = startArgument.LocalPortMax;

            _loggingNet.Information("ChatManagerForm ( ***** ChatManagerStart ***** )");

            _loggingNet.Information(string.Format("ChatManagerForm (GmIPAddoress={0})", startArgument.GmIPAddoress));
            _loggingNet.Information(string.Format("ChatManagerForm (GmPort={0})", startArgument.GmPort));
            _loggingNet.Information(string.Format("ChatManagerForm (SlapID={0})", startArgument.SlapID));
            _loggingNet.Information(string.Format("ChatManagerForm (GroupID={0})", startArgument.GroupID));
            _loggingNet.Information(string.Format("ChatManagerForm (Idling={0})", startArgument.Idling));
            _loggingNet.Information(string.Format("ChatManagerForm (LogLevel={0})", startArgument.LogLevel));
            _loggingNet.Information(string.Format("ChatManagerForm (LogFilePath={0})", startArgument.LogFilePath));
            _loggingNet.Information(string.Format("ChatManagerForm (LocalAddress={0})", startArgument.LocalAddress));
            _loggingNet.Information(string.Format("ChatManagerForm (LocalPortMin={0})", startArgument.LocalPortMin));
            _loggingNet.Information(string.Format("ChatManagerForm (LocalPortMax={0})", startArgument.LocalPortMax));
            _loggingNet.Information(string.Format("ChatManagerForm (LogMode={0})", startArgument.LogMode));
            _loggingNet.Information(string.Format("ChatManagerForm (LogSize={0})", startArgument.LogSize));
            _loggingNet.Information(string.Format("ChatManagerForm (LogCount={0})", startArgument.LogCount));

            // 完了通知イベントハドラー追加
            chatManager.Terminate += new ServerTerminateEventHandler(chatManager_Terminate);

            //起動
            chatManager.Start(startArgument.GmIPAddoress, startArgument.GmPort, startArgument.SlapID, startArgument.GroupID);
        }

        private void chatManager_Terminate(object sender, EventArgs e)
        {
            // The manager is disposed first. Terminate may arrive on a thread other than the
            // form's, so Close is then queued to the UI thread with BeginInvoke, which returns
            // without waiting.
            chatManager.Dispose();
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(this.Close));
            }
            else
            {
                this.Close();
            }
            // When Close was queued, this end line can be written before the form has actually
            // closed.
            _loggingNet.Information("ChatManagerForm ( ***** ChatManagerEnd ***** )");
        }

    }
}
