// Stand-in for the tools library's CheckedMessageBox: a message box shown on the given owner form.
using System.Windows.Forms;

namespace TwinCAT.Scope2.Tools
{
    public static class CheckedMessageBox
    {
        public static DialogResult ShowForm(IWin32Window owner, string caption, string text, MessageBoxIcon icon)
        {
            return owner != null
                ? MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon)
                : MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
        }
    }
}
