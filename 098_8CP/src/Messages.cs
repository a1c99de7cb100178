/*
 * Wraps MessageBox with fixed "Error" and "Info" captions and matching icons, so callers pass only
 * the text. The void overloads show a single OK button; the overloads that take buttons return the
 * DialogResult the user picked.
 */
using System.Windows.Forms;

namespace CopyProtectorLib
{
    public class Messages
    {
        public Messages()
        {
        }

        public static void Error(string msg)
        {
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public static DialogResult Error(string msg, MessageBoxButtons buttons)
        {
            return MessageBox.Show(msg, "Error", buttons, MessageBoxIcon.Hand);
        }

        public static void Info(string msg)
        {
            MessageBox.Show(msg, "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Info(string msg, MessageBoxButtons buttons)
        {
            return MessageBox.Show(msg, "Info", buttons, MessageBoxIcon.Asterisk);
        }
    }  
}
