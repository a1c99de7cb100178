/*
 * Base dialog form that, after the constructor lays it out, removes the last two entries of its
 * window system menu through user32 calls, usually the Close command and its separator, which
 * disables the title bar close button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Daltalix.Measurement.MsmntLogic
{
   public class frmBaseDialog : Form
   {
      private IContainer components;

      [DllImport("user32.dll")]
      private static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);

      [DllImport("user32.dll")]
      private static extern int GetMenuItemCount(IntPtr hMenu);

      [DllImport("user32.dll")]
      private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

      [DllImport("user32.dll")]
      private static extern int DrawMenuBar(IntPtr hWnd);

      public frmBaseDialog()
      {
         this.InitializeComponent();
         try { this.DisableCloseButton(); } catch (TypeLoadException) { } // no user32 (Mono): the close button stays
      }

      public void DisableCloseButton()
      {
        IntPtr num = GetSystemMenu(this.Handle, 0);
        int uMenuItems = GetMenuItemCount(num);
        // The last item is removed first, so uMenuItems - 2 still points at the item that was
        // second to last.
        RemoveMenu(num, uMenuItems - 1, 1026);
        RemoveMenu(num, uMenuItems - 2, 1026);
        DrawMenuBar(this.Handle);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && this.components != null)
            this.components.Dispose();
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof (frmBaseDialog));
         this.SuspendLayout();
         this.AutoScaleDimensions = new SizeF(6f, 13f);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.ClientSize = new Size(292, 266);
         this.Name = "frmBaseDialog";
         this.Text = "frmBaseDialog";
         this.ResumeLayout(false);
      }
   }
}
