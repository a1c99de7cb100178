/*
 * Runs an action on the thread owning a WinForms control, marshalling synchronously via
 * Control.Invoke from other threads and calling it directly otherwise.
 */
using System;

using System.Windows.Forms;

namespace dotNETUtils
{
    public class UIUpdater
    {
        private Control internalControl;
        public UIUpdater(Control control)
        {
            internalControl = control;
        }
        public void Invoke(Action action)
        {
            if (internalControl.InvokeRequired)
            {
                internalControl.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
