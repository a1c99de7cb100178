// Stand-in for SourceGrid2: base of all cells; passes user actions on to the cell's behaviours.
using System;
using System.Collections.Generic;
using SourceGrid2.BehaviorModels;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace SourceGrid2.Cells.Virtual
{
    /// <summary>
    /// A cell whose value is read and written by position. Derive and implement GetValue and StoreValue
    /// to show data kept elsewhere (one object for a whole column of a GridVirtual).
    /// </summary>
    public abstract class CellVirtual : ICellVirtual
    {
        private readonly BehaviorModelCollection behaviors = new BehaviorModelCollection();
        private IVisualModel visualModel = Common.Default;

        protected CellVirtual()
        {
            EditableMode = EditableMode.Default;
            EnableEdit = true;
        }

        /// <summary>The grid the cell belongs to (null: none yet).</summary>
        public GridVirtual Grid { get; internal set; }

        public BehaviorModelCollection Behaviors { get { return behaviors; } }

        public IVisualModel VisualModel
        {
            get { return visualModel; }
            set
            {
                visualModel = value ?? Common.Default;
                if (Grid != null) Grid.Invalidate();
            }
        }

        public IDataModel DataModel { get; set; }

        public EditableMode EditableMode { get; set; }

        /// <summary>false: the editor does not open (a check box does not toggle).</summary>
        public bool EnableEdit { get; set; }

        public abstract object GetValue(Position position);

        /// <summary>Keeps <paramref name="value"/> for <paramref name="position"/>.</summary>
        protected abstract void StoreValue(Position position, object value);

        /// <summary>Stores the value, repaints and, when it changed, calls the behaviours' OnValueChanged.</summary>
        public void SetValue(Position position, object value)
        {
            object old = GetValue(position);
            StoreValue(position, value);
            if (Grid != null)
            {
                Grid.Invalidate();
                if (!Equals(old, value))
                {
                    PositionEventArgs e = new PositionEventArgs(position, this);
                    Raise(b => b.OnValueChanged(e));
                }
            }
        }

        public virtual string GetDisplayText(Position position)
        {
            object value = GetValue(position);
            if (DataModel != null)
                return DataModel.ValueToString(value);
            return value == null ? string.Empty : value.ToString();
        }

        public void StartEdit(Position position, object newStartEditValue)
        {
            if (Grid != null)
                Grid.StartEditCell(this, position, newStartEditValue, false);
        }

        public void StartEdit(Position position)
        {
            StartEdit(position, null);
        }

        internal bool CanReceiveFocus
        {
            get
            {
                foreach (IBehaviorModel b in behaviors)
                {
                    if (!b.CanReceiveFocus) return false;
                }
                return true;
            }
        }

        /// <summary>Calls <paramref name="call"/> on each behaviour (on a copy of the list: a handler may change it).</summary>
        internal void Raise(Action<IBehaviorModel> call)
        {
            foreach (IBehaviorModel b in new List<IBehaviorModel>(behaviors))
                call(b);
        }

        internal virtual void OnClick(PositionEventArgs e)
        {
            Raise(b => b.OnClick(e));
        }
    }
}
