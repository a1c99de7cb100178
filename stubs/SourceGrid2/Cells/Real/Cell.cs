// Stand-in for SourceGrid2: a cell of a Grid that keeps its own value.
using System;
using System.Drawing;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace SourceGrid2.Cells.Real
{
    public class Cell : CellVirtual, ICell
    {
        private object value;
        private int columnSpan = 1;
        private IVisualModel ownVisualModel;
        internal RowInfo RowInfo;
        internal ColumnInfo ColumnInfo;

        /// <summary>An editable cell; the editor converts typed text to <paramref name="type"/>.</summary>
        public Cell(object value, Type type)
            : this(value, type == null ? null : Utility.CreateDataModel(type))
        {
        }

        /// <param name="dataModel">The editor; null: not editable.</param>
        public Cell(object value, IDataModel dataModel)
            : this(value, dataModel, null)
        {
        }

        /// <param name="dataModel">The editor; null: not editable.</param>
        /// <param name="visualModel">The look; null: plain white cell.</param>
        public Cell(object value, IDataModel dataModel, IVisualModel visualModel)
        {
            this.value = value;
            DataModel = dataModel;
            if (visualModel != null)
                VisualModel = visualModel;
        }

        /// <summary>Row in the grid; -1 when the cell is in no grid.</summary>
        public int Row { get { return RowInfo == null ? -1 : RowInfo.Index; } }

        /// <summary>Column in the grid; -1 when the cell is in no grid.</summary>
        public int Column { get { return ColumnInfo == null ? -1 : ColumnInfo.Index; } }

        public object Value
        {
            get { return value; }
            set
            {
                if (Grid != null && RowInfo != null && ColumnInfo != null)
                    SetValue(new Position(Row, Column), value);
                else
                    this.value = value;
            }
        }

        public string ToolTipText { get; set; }

        /// <summary>Number of columns the cell covers, to its right.</summary>
        public int ColumnSpan
        {
            get { return columnSpan; }
            set
            {
                columnSpan = Math.Max(1, value);
                if (Grid != null) Grid.LayoutChanged();
            }
        }

        /// <summary>Back colour of this cell alone (the visual model is copied for the cell on first change).</summary>
        public Color BackColor
        {
            get { return VisualModel.BackColor; }
            set { OwnVisualModel().BackColor = value; }
        }

        /// <summary>Text alignment of this cell alone (the visual model is copied for the cell on first change).</summary>
        public ContentAlignment TextAlignment
        {
            get { return VisualModel.TextAlignment; }
            set { OwnVisualModel().TextAlignment = value; }
        }

        public override object GetValue(Position position)
        {
            return value;
        }

        protected override void StoreValue(Position position, object value)
        {
            this.value = value;
        }

        /// <summary>The text the cell shows (a cell may be the value of another cell).</summary>
        public override string ToString()
        {
            return GetDisplayText(new Position(Row, Column));
        }

        private IVisualModel OwnVisualModel()
        {
            if (ownVisualModel == null || !ReferenceEquals(ownVisualModel, VisualModel))
            {
                ownVisualModel = (IVisualModel)VisualModel.Clone();
                VisualModel = ownVisualModel;
            }
            return ownVisualModel;
        }
    }

    /// <summary>A check-box cell; its Value is a bool that a click toggles (when EnableEdit).</summary>
    public class CheckBox : Cell
    {
        public CheckBox(bool checkedValue)
            : base(checkedValue, (IDataModel)null, VisualModels.CheckBox.Default)
        {
        }

        public bool Checked
        {
            get { return Value is bool && (bool)Value; }
            set { Value = value; }
        }

        internal override void OnClick(PositionEventArgs e)
        {
            if (EnableEdit)
                Checked = !Checked;
            base.OnClick(e);
        }
    }

    /// <summary>A cell edited with a combo box offering <paramref name="standardValues"/>.</summary>
    public class ComboBox : Cell
    {
        /// <param name="standardValuesExclusive">true: only the listed values can be chosen.</param>
        public ComboBox(object value, Type type, object[] standardValues, bool standardValuesExclusive)
            : base(value, new EditorComboBox(type, standardValues, standardValuesExclusive))
        {
        }
    }
}
