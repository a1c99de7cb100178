using System.Resources;
using System.Windows.Forms;
using System.Threading;

namespace Daltalix.Common
{
	/// <summary>
	/// Each dialog is modal and blocks the calling thread until dismissed.
	/// </summary>
	public class Messages
	{
		/// <summary>
		/// Wrapper to display an error message
		/// </summary>
		/// <param name="msg"></param>
		public static void Error(string msg)
		{
			MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Wrapper to display an error message
		/// </summary>
		/// <param name="msg"></param>
		public static DialogResult Error(string msg, MessageBoxButtons buttons)
		{
			return MessageBox.Show(msg, "Error", buttons, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Wrapper to display an info message
		/// </summary>
		/// <param name="msg"></param>
		public static void Info(string msg)
		{
			MessageBox.Show(msg, "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// This overload matches ParameterizedThreadStart, which InfoAsync relies on. Null shows an
		/// empty message.
		/// </summary>
		public static void Info(object msg)
		{
            if (msg == null)
                msg = string.Empty;
			MessageBox.Show(msg.ToString(), "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
		
		public static bool InfoYesNo(string msg)
		{
			DialogResult result = MessageBox.Show(msg,"Info",MessageBoxButtons.YesNo,MessageBoxIcon.Asterisk);
			if (result == DialogResult.Yes) 
			{
				return true;				
			}

            return false;
            
        }


		/// <summary>
		/// Wrapper to display an info message
		/// </summary>
		/// <param name="msg"></param>
		public static DialogResult Info(string msg,MessageBoxButtons buttons)
		{
			return MessageBox.Show(msg, "Info", buttons, MessageBoxIcon.Asterisk);
		}

        /// <summary>
        /// The box runs on a new thread, so the caller returns at once and the box has no owner
        /// window. Only errors from starting the thread are swallowed.
        /// </summary>
        public static void InfoAsync(string msg) 
        {
            try 
			{
				Thread thread = new Thread(new ParameterizedThreadStart(Messages.Info));
				thread.Start(msg);
			}
            catch 
			{ /* if there is no window yet -> ignore error*/ }
        }

	}
}
