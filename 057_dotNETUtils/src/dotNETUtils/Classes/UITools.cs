/*
 * Exposes the Win32 SetForegroundWindow call for bringing a window to the front.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace dotNETUtils
{
    public static class UITools
    {
        [DllImport("User32.dll")]
        public static extern Boolean SetForegroundWindow(IntPtr hWnd);
    }
}
