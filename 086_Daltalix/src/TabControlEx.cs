/*
 * Draws each tab with its caption centred, the selected tab in bold, and a small close glyph near
 * its right edge. A press on a tab records that page, and a press inside the selected tab's glyph
 * also switches the glyph to its active image. A release inside the glyph asks the recorded page
 * whether it may close, then removes it and notifies it. The recorded page links each press to the
 * next release, which clears it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace Daltalix
{

    public class TabControlEx : TabControl
    {

        //FIELDS

        private System.ComponentModel.Container components = null;

        private Font tabFont;

        private Bitmap closeInactiveBitmap;

        private Bitmap closeActiveBitmap;

        private TabPagePlugin tabPagePlugin = null;

        private bool mouseDown = false;



        //PUBLIC

        public  TabControlEx()
            : base()
        {

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.TabStop = false;

            // Built once from the current font, so a later change to Font does not update the bold
            // font.
            this.tabFont = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Bold);

            // Both glyphs come from embedded resources looked up through GetImageStream.
            this.closeInactiveBitmap = new Bitmap(GetImageStream("close_tab_inactive.bmp"));

            this.closeActiveBitmap = new Bitmap(GetImageStream("close_tab_active.bmp"));

        }



        //PROTECTED

        protected override void Dispose(bool disposing)
        {

            if (disposing)
            {

                if (components != null)
                {
                    components.Dispose();
                }

            }

            base.Dispose(disposing);

        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {

            base.OnDrawItem(e);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            RectangleF closeButton = RectangleF.Empty;

            for (int index = 0; index < this.TabCount; index++)
            {

                closeButton = this.GetTabRect(index);

                // The glyph is 13 by 13 and starts 16 pixels left of the tab's right edge at a
                // fixed y of 4; a tab at X 100 with width 80 gets its glyph at x 164.
                e.Graphics.DrawImage(this.closeInactiveBitmap, closeButton.X + closeButton.Width - 16, 4f, 13f, 13f);

                string text = this.TabPages[index].Text;

                var horizontalAlign = new StringFormat();

                // Center text in rectangle
                horizontalAlign.Alignment = StringAlignment.Center;

                Font tabFont = this.Font; // not selected tabs

                if (index == this.SelectedIndex)
                {
                    tabFont = this.tabFont; // selected tab

                    // The active glyph is painted over the inactive one only while a press on the
                    // selected tab's glyph is pending.
                    if (this.mouseDown)
                    {
                        e.Graphics.DrawImage(this.closeActiveBitmap, closeButton.X + closeButton.Width - 16, 4f, 13f, 13f);
                    }
                }

                e.Graphics.DrawString(text, tabFont, new SolidBrush(this.TabPages[index].ForeColor), closeButton, horizontalAlign);

            }

        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e); // Mono's TabControl selects the clicked tab here
            if (this.SelectedIndex < 0) return; // no tab (a click on the empty control)
            // The cast requires the selected page to be a TabPagePlugin; OnMouseUp uses the stored
            // page.
            this.tabPagePlugin = (TabPagePlugin)this.TabPages[this.SelectedIndex];
            this.tabPagePlugin.TabMouseDown();

            RectangleF closeButton = this.GetTabRect(this.SelectedIndex);
            // This must match the rectangle used in OnDrawItem so the hit test lines up with the
            // painted glyph.
            closeButton = new RectangleF(closeButton.X + closeButton.Width - 16, 4f, 13f, 13f);
            var point = new Point(e.X, e.Y);

            if (closeButton.Contains(point))
            {
                this.mouseDown = true;
            }

        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.tabPagePlugin == null) return; // the press was on no tab
            RectangleF closeButton = this.GetTabRect(this.SelectedIndex);
            closeButton = new RectangleF(closeButton.X + closeButton.Width - 16, 4f, 13f, 13f);
            var point = new Point(e.X, e.Y);

            // Only the release position is tested, so a press anywhere on a tab followed by a
            // release on the glyph still closes the page.
            if (closeButton.Contains(point))
            {
                // If TabRemoving returns false, the page stays.
                if (this.tabPagePlugin.TabRemoving())
                {
                    this.TabPages.Remove(this.tabPagePlugin);
                    int selected = this.SelectedIndex; this.SelectedIndex = -1; this.SelectedIndex = selected; // Mono shows the tab moved into the selected place only when it is selected anew
                    this.tabPagePlugin.TabRemoved();
                }

                this.mouseDown = false;
            }

            // Clearing the page makes a later release without a press on a tab do nothing.
            this.tabPagePlugin = null;

        }

        // PRIVATE

        private void InitializeComponent()
        {

            this.components = new System.ComponentModel.Container();
            this.TabStop = false;
            this.DrawMode = TabDrawMode.OwnerDrawFixed;

        }

        private Stream GetImageStream(string name)
        {
            // For example, "close_tab_active.bmp" is looked up as "Daltalix.close_tab_active.bmp".
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Daltalix." + name);
        }

    }
}
