/*
 * Adds two private delegate types to the partial main form class.
 */
using System.Windows.Forms;

using Daltalix.Plugins;
using SingleInstancing;


namespace Daltalix
{
    public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
    {
        /// <summary>
        /// Takes one MessageEventArgs argument and returns nothing.
        /// </summary>
        private delegate void InstanceInvoker(MessageEventArgs e);

        private delegate void MessageHandler();
    }
}
