using System;
using System.Windows.Forms;
using SingleInstancing;

namespace Daltalix
{
    /// <summary>
    /// What a later start of the program handed over (SingleInstanceApplication.NewInstanceMessage), shown in the
    /// window of the running one: frmMain invokes ShowMessage on its GUI thread.
    /// </summary>
    public class MessageContext
    {
        public Form Owner;

        public object message;

        /// <summary>
        /// Passes the message to the owner as a second-instance message (a .cmf file name opens there).
        /// </summary>
        public void ShowMessage()
        {
            ISingleInstanceEnforcer enforcer = Owner as ISingleInstanceEnforcer;
            if (enforcer != null)
            {
                enforcer.OnMessageReceived(new MessageEventArgs(message));
            }
            else if (message != null)
            {
                MessageBox.Show(Owner, message.ToString());
            }
        }
    }
}
