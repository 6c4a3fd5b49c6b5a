using System.Windows.Forms;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// 表示されないフォーム. Its handle exists once constructed, so BeginInvoke reaches the UI thread.
    /// </summary>
    public class InvisibleForm : Form
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public InvisibleForm()
        {
            CreateHandle();
        }

        /// <summary>
        /// 常に非表示
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }
    }
}
