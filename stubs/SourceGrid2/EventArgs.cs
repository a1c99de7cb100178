// Stand-in for SourceGrid2: the event arguments passed to behaviours and grid events.
using System;
using System.Windows.Forms;
using SourceGrid2.Cells;

namespace SourceGrid2
{
    public delegate void PositionCancelEventHandler(object sender, PositionCancelEventArgs e);

    public class PositionEventArgs : EventArgs
    {
        private readonly Position position;
        private readonly ICellVirtual cell;

        public PositionEventArgs(Position position, ICellVirtual cell)
        {
            this.position = position;
            this.cell = cell;
        }

        public Position Position { get { return position; } }
        public ICellVirtual Cell { get { return cell; } }
    }

    public class PositionCancelEventArgs : PositionEventArgs
    {
        public PositionCancelEventArgs(Position position, ICellVirtual cell) : base(position, cell) { }

        public bool Cancel { get; set; }
    }

    public class PositionMouseEventArgs : PositionEventArgs
    {
        public PositionMouseEventArgs(Position position, ICellVirtual cell, MouseEventArgs mouseEventArgs)
            : base(position, cell)
        {
            MouseEventArgs = mouseEventArgs;
        }

        public MouseEventArgs MouseEventArgs { get; private set; }
    }

    public class PositionKeyEventArgs : PositionEventArgs
    {
        public PositionKeyEventArgs(Position position, ICellVirtual cell, KeyEventArgs keyEventArgs)
            : base(position, cell)
        {
            KeyEventArgs = keyEventArgs;
        }

        public KeyEventArgs KeyEventArgs { get; private set; }
    }

    public class PositionKeyPressEventArgs : PositionEventArgs
    {
        public PositionKeyPressEventArgs(Position position, ICellVirtual cell, KeyPressEventArgs keyPressEventArgs)
            : base(position, cell)
        {
            KeyPressEventArgs = keyPressEventArgs;
        }

        public KeyPressEventArgs KeyPressEventArgs { get; private set; }
    }

    /// <summary>Raised to a cell's behaviours before its right-click menu opens; ContextMenu may be added to.</summary>
    public class PositionContextMenuEventArgs : PositionEventArgs
    {
        public PositionContextMenuEventArgs(Position position, ICellVirtual cell, MenuCollection contextMenu)
            : base(position, cell)
        {
            ContextMenu = contextMenu;
        }

        public MenuCollection ContextMenu { get; private set; }
    }
}
