/*
 * Parses the process start arguments, showing an error box and exiting if they cannot be read,
 * then runs ChatManagerForm as the main form until it closes.
 */
using System;
using System.Windows.Forms;

using CALTETIX.Softphone.DataMeeting.Common;

namespace CALTETIX.Softphone.DataMeeting.Chat
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            StartArgument startArgument = new StartArgument();

            //プロセス引数の取得　失敗なら終了
            if (startArgument.GetStartArgument() == false)
            {
                MessageBox.Show("引数の記述が正しくありません。\nファイルが壊れているか、バージョンの不一致が考えられます。", "ChatManagerError");
                return;
            }

            Application.EnableVisualStyles();
            // This must run before any window is created, so it precedes constructing the form.
            Application.SetCompatibleTextRenderingDefault(false);

            ChatManagerForm chatManagerForm = new ChatManagerForm(startArgument);

            Application.Run(chatManagerForm);
            return;
        }
    }
}
