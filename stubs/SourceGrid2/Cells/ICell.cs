// Stand-in for SourceGrid2: the cell interfaces.
using SourceGrid2.BehaviorModels;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace SourceGrid2.Cells
{
    /// <summary>A cell that reads and writes its value by position (one cell object may serve many positions).</summary>
    public interface ICellVirtual
    {
        object GetValue(Position position);
        void SetValue(Position position, object value);

        /// <summary>The value as the cell shows it.</summary>
        string GetDisplayText(Position position);

        /// <summary>Opens the cell's editor at <paramref name="position"/>, starting with <paramref name="newStartEditValue"/> (null: the cell's value).</summary>
        void StartEdit(Position position, object newStartEditValue);

        BehaviorModelCollection Behaviors { get; }
        IVisualModel VisualModel { get; set; }

        /// <summary>The editor; null: the cell cannot be edited.</summary>
        IDataModel DataModel { get; set; }

        EditableMode EditableMode { get; set; }
    }

    /// <summary>A cell that sits at one position of a Grid and keeps its own value.</summary>
    public interface ICell : ICellVirtual
    {
        int Row { get; }
        int Column { get; }
        object Value { get; set; }
        string ToolTipText { get; set; }
    }
}
