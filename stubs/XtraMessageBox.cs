// Stand-in for DevExpress' XtraMessageBox, which is not to be had here: the two Show forms this
// library calls, handed on to WinForms' MessageBox.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(String text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
