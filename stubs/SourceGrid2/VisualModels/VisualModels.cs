// Stand-in for SourceGrid2: how a cell looks (colours, font, alignment, image) and how it is painted.
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.Cells;
using SourceLibrary.Drawing;

namespace SourceGrid2.VisualModels
{
    public interface IVisualModel : ICloneable
    {
        Color BackColor { get; set; }
        ContentAlignment TextAlignment { get; set; }

        /// <summary>Paints the cell at <paramref name="position"/> into <paramref name="bounds"/>.</summary>
        void DrawCell(ICellVirtual cell, Position position, Graphics g, Rectangle bounds, Font defaultFont, bool selected, bool focused);

        /// <summary>The size the cell needs to show its content.</summary>
        Size GetMinimumSize(ICellVirtual cell, Position position, Graphics g, Font defaultFont);
    }

    /// <summary>Plain cell look: back and fore colour, font, text alignment and an optional image.</summary>
    public class Common : IVisualModel
    {
        internal static readonly Common Default = new Common(true);

        private bool readOnly;
        private Color backColor = Color.White;
        private Color foreColor = Color.Black;
        private Color focusBackColor = Color.Empty;
        private Color focusForeColor = Color.Empty;
        private Font font;
        private ContentAlignment textAlignment = ContentAlignment.MiddleLeft;
        private Image image;
        private ContentAlignment imageAlignment = ContentAlignment.MiddleLeft;

        /// <param name="readOnly">true: the properties cannot be changed (a shared model).</param>
        public Common(bool readOnly)
        {
            this.readOnly = readOnly;
        }

        public Color BackColor { get { return backColor; } set { CheckWrite(); backColor = value; } }
        public Color ForeColor { get { return foreColor; } set { CheckWrite(); foreColor = value; } }
        /// <summary>Back colour of the focused cell (Color.Empty: BackColor).</summary>
        public Color FocusBackColor { get { return focusBackColor; } set { CheckWrite(); focusBackColor = value; } }
        /// <summary>Fore colour of the focused cell (Color.Empty: ForeColor).</summary>
        public Color FocusForeColor { get { return focusForeColor; } set { CheckWrite(); focusForeColor = value; } }
        /// <summary>null: the grid's font.</summary>
        public Font Font { get { return font; } set { CheckWrite(); font = value; } }
        public ContentAlignment TextAlignment { get { return textAlignment; } set { CheckWrite(); textAlignment = value; } }
        public Image Image { get { return image; } set { CheckWrite(); image = value; } }
        public ContentAlignment ImageAlignment { get { return imageAlignment; } set { CheckWrite(); imageAlignment = value; } }

        private void CheckWrite()
        {
            if (readOnly)
                throw new InvalidOperationException("This visual model is read-only.");
        }

        /// <summary>A writable copy.</summary>
        public virtual object Clone()
        {
            Common copy = (Common)MemberwiseClone();
            copy.readOnly = false;
            return copy;
        }

        public virtual void DrawCell(ICellVirtual cell, Position position, Graphics g, Rectangle bounds, Font defaultFont, bool selected, bool focused)
        {
            Color back = focused && !focusBackColor.IsEmpty ? focusBackColor : backColor;
            Color fore = focused && !focusForeColor.IsEmpty ? focusForeColor : foreColor;
            if (!back.IsEmpty && back.A > 0)
            {
                using (Brush b = new SolidBrush(back))
                    g.FillRectangle(b, bounds);
            }

            Rectangle content = Rectangle.Inflate(bounds, -2, -1);
            DrawContent(cell, position, g, content, font ?? defaultFont, fore);

            if (selected)
            {
                using (Brush b = new SolidBrush(Color.FromArgb(70, SystemColors.Highlight)))
                    g.FillRectangle(b, bounds);
            }
            using (Pen p = new Pen(Color.LightGray))
            {
                g.DrawLine(p, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
                g.DrawLine(p, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
            }
        }

        /// <summary>Draws the image and the text.</summary>
        protected virtual void DrawContent(ICellVirtual cell, Position position, Graphics g, Rectangle content, Font f, Color fore)
        {
            if (image != null)
                g.DrawImage(image, Align(image.Size, content, imageAlignment));

            string text = cell.GetDisplayText(position);
            if (!string.IsNullOrEmpty(text))
            {
                using (StringFormat format = MakeFormat(textAlignment))
                using (Brush b = new SolidBrush(fore))
                    g.DrawString(text, f, b, content, format);
            }
        }

        public virtual Size GetMinimumSize(ICellVirtual cell, Position position, Graphics g, Font defaultFont)
        {
            Size size = Size.Empty;
            string text = cell.GetDisplayText(position);
            if (!string.IsNullOrEmpty(text))
            {
                SizeF s = g.MeasureString(text, font ?? defaultFont);
                size = new Size((int)Math.Ceiling(s.Width), (int)Math.Ceiling(s.Height));
            }
            if (image != null)
                size = new Size(size.Width + image.Width, Math.Max(size.Height, image.Height));
            return new Size(size.Width + 6, size.Height + 4);
        }

        internal static Rectangle Align(Size size, Rectangle area, ContentAlignment alignment)
        {
            int x = area.X, y = area.Y;
            switch (alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x = area.X + (area.Width - size.Width) / 2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = area.Right - size.Width;
                    break;
            }
            switch (alignment)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y = area.Y + (area.Height - size.Height) / 2;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = area.Bottom - size.Height;
                    break;
            }
            return new Rectangle(new Point(x, y), size);
        }

        private static StringFormat MakeFormat(ContentAlignment alignment)
        {
            StringFormat f = new StringFormat(StringFormatFlags.NoWrap);
            f.Trimming = StringTrimming.EllipsisCharacter;
            string name = alignment.ToString();
            f.Alignment = name.EndsWith("Left") ? StringAlignment.Near
                : name.EndsWith("Right") ? StringAlignment.Far : StringAlignment.Center;
            f.LineAlignment = name.StartsWith("Top") ? StringAlignment.Near
                : name.StartsWith("Bottom") ? StringAlignment.Far : StringAlignment.Center;
            return f;
        }
    }

    /// <summary>Look of a check-box cell: a box, ticked when the cell's value is true.</summary>
    public class CheckBox : Common
    {
        internal static new readonly CheckBox Default = new CheckBox(true);

        public CheckBox(bool readOnly) : base(readOnly)
        {
        }

        protected override void DrawContent(ICellVirtual cell, Position position, Graphics g, Rectangle content, Font f, Color fore)
        {
            object value = cell.GetValue(position);
            bool isChecked = value is bool && (bool)value;
            bool enabled = !(cell is Cells.Virtual.CellVirtual) || ((Cells.Virtual.CellVirtual)cell).EnableEdit;
            ButtonState state = ButtonState.Flat;
            if (isChecked) state |= ButtonState.Checked;
            if (!enabled) state |= ButtonState.Inactive;
            Rectangle box = Align(new Size(13, 13), content, ContentAlignment.MiddleCenter);
            ControlPaint.DrawCheckBox(g, box, state);
        }

        public override Size GetMinimumSize(ICellVirtual cell, Position position, Graphics g, Font defaultFont)
        {
            return new Size(19, 17);
        }
    }

    /// <summary>A Common look with further images drawn each at its own place.</summary>
    public class MultiImages : Common
    {
        private PositionedImageCollection subImages = new PositionedImageCollection();

        public MultiImages(bool readOnly) : base(readOnly)
        {
        }

        public PositionedImageCollection SubImages { get { return subImages; } }

        public override object Clone()
        {
            MultiImages copy = (MultiImages)base.Clone();
            copy.subImages = new PositionedImageCollection();
            foreach (PositionedImage i in subImages)
                copy.subImages.Add(i);
            return copy;
        }

        protected override void DrawContent(ICellVirtual cell, Position position, Graphics g, Rectangle content, Font f, Color fore)
        {
            base.DrawContent(cell, position, g, content, f, fore);
            foreach (PositionedImage i in subImages)
            {
                if (i.Image != null)
                    g.DrawImage(i.Image, Align(i.Image.Size, content, i.Alignment));
            }
        }

        public override Size GetMinimumSize(ICellVirtual cell, Position position, Graphics g, Font defaultFont)
        {
            Size size = base.GetMinimumSize(cell, position, g, defaultFont);
            foreach (PositionedImage i in subImages)
            {
                if (i.Image != null)
                    size = new Size(size.Width + i.Image.Width, Math.Max(size.Height, i.Image.Height + 4));
            }
            return size;
        }
    }
}
