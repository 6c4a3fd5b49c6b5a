using System.Windows.Forms;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// A form that never shows. Its handle exists once constructed, so BeginInvoke reaches the UI thread.
    /// </summary>
    public class InvisibleForm : Form
    {
        /// <summary>
        /// Creates the handle
        /// </summary>
        public InvisibleForm()
        {
            CreateHandle();
        }

        /// <summary>
        /// Keeps the form hidden
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }
    }
}
