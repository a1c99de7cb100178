// Stand-in for SourceGrid2: the enums Daltalix uses.
using System;

namespace SourceGrid2
{
    /// <summary>What the grid's right-click menu holds.</summary>
    [Flags]
    public enum ContextMenuStyle
    {
        None = 0,
        /// <summary>An "Auto size columns" item.</summary>
        ColumnResizeWithoutDouble = 1,
        /// <summary>An "Auto size rows" item.</summary>
        RowResize = 2,
        /// <summary>The items of Selection.ContextMenuItems.</summary>
        CellContextMenu = 32
    }

    public enum FocusStyle
    {
        None = 0
    }

    /// <summary>Keys the grid handles itself. Ctrl_V and Ctrl_X are accepted and do nothing here.</summary>
    [Flags]
    public enum GridSpecialKeys
    {
        None = 0,
        Ctrl_V = 2,
        Ctrl_X = 4,
        Arrows = 16,
        Tab = 32,
        PageDownUp = 64,
        Enter = 128,
        Escape = 256,
        Default = Ctrl_V | Ctrl_X | Arrows | Tab | PageDownUp | Enter | Escape
    }

    [Flags]
    public enum AutoSizeMode
    {
        None = 0,
        EnableAutoSize = 1,
        EnableStretch = 2,
        Default = EnableAutoSize | EnableStretch
    }

    /// <summary>When a cell with an editor starts editing.</summary>
    [Flags]
    public enum EditableMode
    {
        None = 0,
        Focus = 1,
        DoubleClick = 2,
        F2Key = 4,
        SingleClick = 8,
        AnyKey = 16,
        Default = DoubleClick | F2Key | AnyKey
    }
}
